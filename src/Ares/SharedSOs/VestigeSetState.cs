namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// A vestige set as the UI shows it: the set's data paired with the owner's stat entry for the
    /// set bonus, whose value counts how many pieces of the set are held.
    /// </summary>
    public class VestigeSetState : IVerifyHash
    {
        public VestigeSetData vestigeSetData;
        public StatEntryState.IReadonly statEntryState;

        public VestigeSetState(VestigeSetData setVestigeSetData, StatEntryState.IReadonly setStatEntryState)
        {
            vestigeSetData = setVestigeSetData;
            statEntryState = setStatEntryState;
        }

        public int GetVerifyHash(VerifyHash verifyHash)
        {
            verifyHash.Advance(vestigeSetData.Guid);
            statEntryState.GetVerifyHash(verifyHash);
            return verifyHash.hash;
        }
    }
}
