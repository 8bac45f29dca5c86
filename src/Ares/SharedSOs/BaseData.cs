/*
 * Abstract base for data assets. It gives each one a serialized string id created when the field
 * initializes, an editor comment, a name-dash-id ToString, and a localization table name looked up
 * from the runtime type.
 */
namespace LansaLix.Ares.SharedSOs
{
    using LansaLix.SharedDataLoader;
    using UnityEngine;

    public abstract class BaseData : LansaLix.SharedDataLoader.UnityEngine.UnityAsset, IGuid
    {
        [SerializeField]
        [Guid]
        private string id = GuidProvider.Asset.CreateGuid(true);

        [SerializeField]
        private DataComment comment = new DataComment();

        public string Guid
        {
            get
            {
                return this.id;
            }
        }

        public override string ToString()
        {
            return this.name + "-" + this.id;
        }

        /// <summary>
        /// Uses GetType(), so each subclass resolves its own table name rather than the table for
        /// BaseData.
        /// </summary>
        public string GetLocTableName()
        {
            return LocalizationSystemHelper.GetStringTableName(this.GetType());
        }
    }
}
