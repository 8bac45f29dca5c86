namespace LansaLix.Ares
{
    public partial class EquipmentRolls
    {
        /// <summary>
        /// The read-only view that equipment states hand out; readers only hash the rolls.
        /// </summary>
        public interface IReadonly : IVerifyHash
        {
        }
    }
}
