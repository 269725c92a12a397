/*
 * Declares a sealed internal holder for two optional flags, each null until assigned.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using Comfort.Common;
using EFT;
using EFT.InventoryLogic;
using HarmonyLib;
using SPT.Reflection.Patching;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace WeekendDropsUI {
    internal sealed class ConfigurationManagerAttributes {
        /// <summary>
        /// Nullable so that an unset flag stays distinguishable from an explicit false.
        /// </summary>
        public bool? Browsable;
        public bool? IsAdvanced;
    }
}
