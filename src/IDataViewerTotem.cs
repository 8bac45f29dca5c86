namespace LansaLix
{
    /// <summary>
    /// Viewer registered by a totem's controller, so totems can be found among an entity's
    /// viewers.
    /// </summary>
    public interface IDataViewerTotem : IDataViewer
    {
    }
}
