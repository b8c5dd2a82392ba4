/*
 * Serializable save record extending USA unit save data with an APC's cargo flags, carried unit
 * and actions left.
 */
using UnityEngine;
using System;
using Vietnam.GameSystems;
using Vietnam.Terrain;

namespace Vietnam.Units
{
    [Serializable]
    public class APCSavableData : USAUnitSavableData
    {
        public bool CarryingSupplies;
        public bool CarryingAmmunition;
        public SavableObjectReference CarriedUnit;
        public int ActionsLeft;
    }
}
