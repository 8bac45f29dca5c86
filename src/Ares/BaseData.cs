/*
 * Common base for data assets: each one gets a serialized id generated when the object is created,
 * exposed as Guid, and a string-table name for localization derived from its runtime type.
 */
using LansaLix.Compatibility.Collections;
using LansaLix.Loading;
using UnityEngine;

namespace LansaLix.Ares
{
	public abstract class BaseData : ScriptableObject, IGuid
	{
		[SerializeField]
		[Guid]
		private string id = GuidProvider.Asset.CreateGuid(true);
		
		[SerializeField]
		private DataComment comment = new DataComment();

		public string Guid => id;
		
		public override string ToString()
		{
			return name + "-" + id;
		}

		public string GetLocTableName()
		{
			return LocalizationSystemHelper.GetStringTableName(GetType());
		}
	}
}
