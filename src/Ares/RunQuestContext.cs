/*
 * Holds a quest id with a progress count and a total. After construction only progress can change,
 * and the nested IReadonly interface exposes the getters without SetProgress.
 */
namespace LansaLix.Ares
{
  public class RunQuestContext : RunQuestContext.IReadonly
  {
    private string questGuid = string.Empty;
    private int progress;
    private int total;

    public RunQuestContext()
    {
    }

    public RunQuestContext(string setQuestGuid, int setProgress, int setTotal)
    {
      this.questGuid = setQuestGuid;
      this.progress = setProgress;
      this.total = setTotal;
    }

    public void SetProgress(int setProgress) => this.progress = setProgress;

    public string GetQuestGuid() => this.questGuid;

    public int GetProgress() => this.progress;

    public int GetTotal() => this.total;

    /// <summary>
    /// A default-constructed instance, 0 of 0, already counts as complete.
    /// </summary>
    public bool IsComplete() => this.progress >= this.total;

    public interface IReadonly
    {
      string GetQuestGuid();

      int GetProgress();

      int GetTotal();

      bool IsComplete();
    }
  }
}
