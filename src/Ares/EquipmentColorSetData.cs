/*
 * Holds four colors for an equipment item as a serializable BaseData. Each color is read through
 * an expression-bodied property. Each is written through a setter that overwrites the r, g, b and
 * a fields of the stored ColorData instead of assigning a new one.
 */
using System;
using UnityEngine;

namespace LansaLix.Ares
{
    [Serializable]
    public sealed class EquipmentColorSetData : BaseData
    {
        [SerializeField] private ColorData primaryColor;
        [SerializeField] private ColorData secondaryColor;
        [SerializeField] private ColorData tertiaryColor;
        [SerializeField] private ColorData quaternaryColor;

        public ColorData PrimaryColor => primaryColor;
        public ColorData SecondaryColor => secondaryColor;
        public ColorData TertiaryColor => tertiaryColor;
        public ColorData QuaternaryColor => quaternaryColor;
        /// <summary>
        /// Copies the channels straight in with no clamping or range check, so values outside 0 to
        /// 1 are stored as given; the other three setters follow the same pattern for their own
        /// slot.
        /// </summary>
        public void SetPrimaryColor(float setR, float setG, float setB, float setA)
        {
            primaryColor.r = setR;
            primaryColor.g = setG;
            primaryColor.b = setB;
            primaryColor.a = setA;
        }

        public void SetSecondaryColor(float setR, float setG, float setB, float setA)
        {
            secondaryColor.r = setR;
            secondaryColor.g = setG;
            secondaryColor.b = setB;
            secondaryColor.a = setA;
        }
      
        public void SetTertiaryColor(float setR, float setG, float setB, float setA)
        {
            tertiaryColor.r = setR;
            tertiaryColor.g = setG;
            tertiaryColor.b = setB;
            tertiaryColor.a = setA;
        }
        
        public void SetQuaternaryColor(float setR, float setG, float setB, float setA)
        {
            quaternaryColor.r = setR;
            quaternaryColor.g = setG;
            quaternaryColor.b = setB;
            quaternaryColor.a = setA;
        }
    }
}
