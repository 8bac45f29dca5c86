/*
 * Named grouping of cosmetics and cosmetic bundles under one localized set name. Both getters
 * return the serialized lists themselves as mutable List types, so adding or removing through them
 * changes this object's lists for every other reader.
 */
using System.Collections.Generic;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    public sealed class CosmeticSetData : BaseData, IGuid, INameable
    {
        public string NameKey 
        { 
            get { return setName; }
        }
        
        public List<CosmeticData> CosmeticDatas 
        { 
            get { return cosmeticDatas; } 
        }
        
        public List<CosmeticBundleData> CosmeticBundleDatas 
        { 
            get { return cosmeticBundleDatas; }
        }
        
        [Localize]
        [SerializeField] private string setName = string.Empty;
        [SerializeField] private List<CosmeticData> cosmeticDatas = new List<CosmeticData>();
        [SerializeField] private List<CosmeticBundleData> cosmeticBundleDatas = new List<CosmeticBundleData>();
    }
}
