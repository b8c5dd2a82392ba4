/*
 * Save record for a transport helicopter: supply and ammunition cargo flags, a carried-unit
 * reference and remaining actions.
 */
using Vietnam.GameSystems;

namespace Vietnam.Units
{
    public class TransportHelicopterSavableData : USAUnitSavableData
    {
        public bool CarryingSupplies;
        public bool CarryingAmmunition;

        public SavableObjectReference CarriedUnit;
        public int ActionsLeft;
    }
}
