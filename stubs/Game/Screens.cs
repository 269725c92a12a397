// Stand-in for the game's menu screens (Assembly-CSharp, EFT.UI): the main menu, the inventory screen
// with its tabs, the item UI context and the raid's end screen. Each draws a plain caption so the host's
// screen print shows where the game is; clicks reach them only while their raycaster is on.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using EFT.InventoryLogic;
using UnityEngine.UI;

namespace EFT.UI
{
    public abstract class GameScreen : MonoBehaviour
    {
        private GraphicRaycaster _raycaster;

        /// <summary>False while something in front of the game (a plug-in's panel) took its clicks.</summary>
        public bool TakesClicks => _raycaster == null || _raycaster.enabled;

        protected abstract string Caption { get; }

        private void Start() => _raycaster = gameObject.AddComponent<GraphicRaycaster>();

        protected virtual void OnGUI()
        {
            GUI.Label(new Rect(20, 10, 400, 24), Caption, GUI.skin.label);
        }
    }

    public class MenuScreen : GameScreen
    {
        protected override string Caption => "[game] Main menu";
    }

    /// <summary>A tab along the top of the inventory screen.</summary>
    public class InventoryTab
    {
        public string Label { get; set; }
        public event Action Clicked;

        public InventoryTab(string label) { Label = label; }

        internal void Click() => Clicked?.Invoke();
    }

    public class InventoryScreen : GameScreen
    {
        private InventoryController _inventoryController;

        public List<InventoryTab> Tabs { get; } = new List<InventoryTab>
        {
            new InventoryTab("Gear"), new InventoryTab("Health"), new InventoryTab("Skills"), new InventoryTab("Map"), new InventoryTab("Tasks")
        };

        protected override string Caption => "[game] Inventory";

        /// <summary>Opens the screen on the player's inventory.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Show(InventoryController controller)
        {
            _inventoryController = controller;
            gameObject.SetActive(true);
        }

        public void Close() => gameObject.SetActive(false);

        /// <summary>Clicks the first tab whose label contains the text; false when none does or clicks are blocked.</summary>
        public bool ClickTab(string text)
        {
            var tab = Tabs.FirstOrDefault(t => t.Label != null && t.Label.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
            if (tab == null || !TakesClicks) return false;
            tab.Click();
            return true;
        }

        protected override void OnGUI()
        {
            base.OnGUI();
            for (int i = 0; i < Tabs.Count; i++)
                GUI.Label(new Rect(20 + i * 180, 40, 170, 24), "[tab] " + Tabs[i].Label, GUI.skin.label);
        }
    }

    public class ItemUiContext : MonoBehaviour
    {
        private InventoryController inventoryController_0;

        public static ItemUiContext Instance { get; private set; }

        public void Configure(InventoryController controller)
        {
            inventoryController_0 = controller;
            Instance = this;
        }
    }
}

namespace EFT.UI.SessionEnd
{
    /// <summary>The screen shown when a raid ends: how the player left it.</summary>
    public class SessionResultExitStatus : EFT.UI.GameScreen
    {
        public static ExitStatus LastStatus { get; internal set; }

        protected override string Caption => "[game] Raid ended: " + LastStatus;

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Awake() => Debug.Log("[game] Raid end screen: " + LastStatus);
    }
}

namespace EFT.UI
{
    public enum EUISoundType
    {
        ButtonClick, ButtonBottomBarClick, TabButton, MenuEscape, MenuInspectorWindowOpen, ErrorMessage, Ready,
        QuestUpdated, QuestFinished, QuestCompleted, QuestTurnedIn, InsuranceItemReturnedToStash
    }

    /// <summary>The game's UI sound player; what it played is kept, newest last.</summary>
    public class GUISounds
    {
        public List<EUISoundType> Played { get; } = new List<EUISoundType>();

        public void PlayUISound(EUISoundType soundType) => Played.Add(soundType);
    }
}
