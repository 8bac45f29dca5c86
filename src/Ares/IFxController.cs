namespace LansaLix.Ares
{
    /// <summary>
    /// A spawned effect that can follow the entity controller it was spawned for.
    /// </summary>
    public interface IFxController
    {
        void BindEntityController(WorldUnitController unitController, FxHandle handle);
        void BindEntityController(WorldInteractableController iactController, FxHandle handle);
        void BindEntityController(WorldPickupController pickupCtrl, FxHandle handle);
        void BindEntityController(WorldLootController lootCtrl, FxHandle handle);
        void BindEntityController(WorldTotemController totemCtrl, FxHandle handle);
    }
}
