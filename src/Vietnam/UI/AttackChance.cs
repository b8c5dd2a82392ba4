/*
 * Shows an attack chance as a whole percentage together with icons for the combat modifiers in
 * effect. Each icon whose flag is set in Modifiers is added to a list, and the others are hidden.
 * The listed icons are then laid out in a row centred on the local origin, XSpacing apart, and
 * switched on.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Vietnam.UI
{
    public class AttackChance : MonoBehaviour
    {
        #region Fields

        public SpriteText AttackChanceLabel;
        public GameObject TerrainUp, TerrainDown;
        public GameObject Spotting, Weather;
        public float XSpacing;
        List<GameObject> ProcessList = new List<GameObject>();

        #endregion

        #region Methods

        public void ShowChance(float AttackChance, GameSystems.CombatModifiers Modifiers)
        {
            gameObject.SetActive(true);

            //Set the label
            if(AttackChanceLabel != null)
                AttackChanceLabel.Text = ((int)(AttackChance * 100.0f)).ToString();

            // The list is reused between calls, so it is cleared before this call's icons are
            // added.
            ProcessList.Clear();

            //First the TerrainUp symbol
            if (TerrainUp != null)
            {
                if ((Modifiers & GameSystems.CombatModifiers.TerrainPlus) > 0)
                    ProcessList.Add(TerrainUp);
                else
                    TerrainUp.SetActive(false);
            }

            //Terrain Down
            if (TerrainDown != null)
            {
                if ((Modifiers & GameSystems.CombatModifiers.TerrainMinus) > 0)
                    ProcessList.Add(TerrainDown);
                else
                    TerrainDown.SetActive(false);
            }

            //Spotting
            if (Spotting != null)
            {
                if ((Modifiers & GameSystems.CombatModifiers.Spotting) > 0)
                    ProcessList.Add(Spotting);
                else
                    Spotting.SetActive(false);
            }

            //Weather
            if (Weather != null)
            {
                if ((Modifiers & GameSystems.CombatModifiers.Weather) > 0)
                    ProcessList.Add(Weather);
                else
                    Weather.SetActive(false);
            }

            //Position them
            float XStart = -XSpacing*(ProcessList.Count-1)*0.5f;

            for( int i=0; i<ProcessList.Count; i++ )
            {
                GameObject go = ProcessList[i];

                Vector3 Pos = Vector3.zero;
                Pos.x = XStart + (float)i*XSpacing;
                go.transform.localPosition = Pos;
                go.SetActive(true);
            }
        }
        #endregion
    }
}
