/*
 * Describes one unlock notification, such as a cosmetic, bundle, currency amount, season premium
 * pass, equipment or supporter pack. Each SetFor method clears the previous content, sets the
 * player handle, the notification type and that type's payload, and returns the same instance so a
 * call can be chained. This makes one instance reusable across notifications, with only the
 * current type's payload left set. Skipping is allowed by default and is turned off through
 * DisableNotificationSkip after the SetFor call.
 */
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using UnityEngine;
using UnityEngine.UI;

namespace LansaLix
{
	public sealed class UnlockNotificationInfo
	{
		public UnlockNotificationType NotificationType { get; private set; }
		public CosmeticData CosmeticData { get; private set; }
		public CosmeticBundleData CosmeticBundleData { get; private set; }
		public SeasonPremiumPassData SeasonPremiumPassData { get; private set; }
		public EquipmentData EquipmentData { get; private set; }
		public CurrencyType CurrencyType { get; private set; }
		public long CurrencyAmount { get; private set; }
		public EntityHandle PlayerEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
		public bool CanSkipNotification { get; private set; } = true;

		/// <summary>
		/// PlayerEntityHandle is left as it was here, and every SetFor method assigns it right
		/// after clearing.
		/// </summary>
		private void Clear()
        {
			this.NotificationType = UnlockNotificationType.NONE;
			this.CosmeticData = null;
			this.CosmeticBundleData = null;
			this.SeasonPremiumPassData = null;
			this.EquipmentData = null;
			this.CurrencyType = CurrencyType.NONE;
			this.CurrencyAmount = 0;
			CanSkipNotification = true;
		}

		public UnlockNotificationInfo SetForCosmeticUnlock(CosmeticData setCosmeticData, EntityHandle setPlayerEntityHandle)
        {
			Clear();
			this.PlayerEntityHandle = setPlayerEntityHandle;
			this.NotificationType = UnlockNotificationType.CosmeticUnlocked;
			this.CosmeticData = setCosmeticData;
			return this;
        }

		public UnlockNotificationInfo SetForCosmeticBundleUnlock(CosmeticBundleData setCosmeticBundleData, EntityHandle setPlayerEntityHandle)
		{
			Clear();
			this.PlayerEntityHandle = setPlayerEntityHandle;
			this.NotificationType = UnlockNotificationType.CosmeticBundleUnlocked;
			this.CosmeticBundleData = setCosmeticBundleData;
			return this;
		}

		public UnlockNotificationInfo SetForCurrencyUnlock(long setCurrencyAmount, CurrencyType setCurrencyType, EntityHandle setPlayerEntityHandle)
        {
			Clear();
			this.PlayerEntityHandle = setPlayerEntityHandle;
			this.NotificationType = UnlockNotificationType.CurrencyObtained;
			this.CurrencyAmount = setCurrencyAmount;
			this.CurrencyType = setCurrencyType;
			return this;
		}

		public UnlockNotificationInfo SetForSeasonPremiumPassUnlock(SeasonPremiumPassData setSeasonPremiumPassData, EntityHandle setPlayerEntityHandle)
		{
			Clear();
			this.PlayerEntityHandle = setPlayerEntityHandle;
			this.NotificationType = UnlockNotificationType.SeasonPremiumPassObtained;
			this.SeasonPremiumPassData = setSeasonPremiumPassData;
			return this;
		}

		public UnlockNotificationInfo SetForEquipmentUnlock(EquipmentData setEquipmentData, EntityHandle setPlayerEntityHandle)
		{
			Clear();
			this.PlayerEntityHandle = setPlayerEntityHandle;
			this.NotificationType = UnlockNotificationType.EquipmentData;
			this.EquipmentData = setEquipmentData;
			return this;
		}

		/// <summary>
		/// The supporter pack uses the same SeasonPremiumPassData field as the season premium pass;
		/// only NotificationType tells the two apart.
		/// </summary>
		public UnlockNotificationInfo SetForSupporterPackUnlock(SeasonPremiumPassData setSeasonPremiumPassData, EntityHandle setPlayerEntityHandle)
		{
			Clear();
			this.PlayerEntityHandle = setPlayerEntityHandle;
			this.NotificationType = UnlockNotificationType.SupporterPackObtained;
			this.SeasonPremiumPassData = setSeasonPremiumPassData;
			return this;
		}

		public void DisableNotificationSkip()
        {
			// Must come after the SetFor call, since each SetFor call's Clear sets skipping back
			// to allowed.
			CanSkipNotification = false;
		}
	}
}
