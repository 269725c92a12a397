using UnityEngine;

namespace WeekendDropsUI.UI
{
    /// <summary>
    /// Scales everything drawn between Begin and End from a 1080-line layout to the real screen,
    /// times the user's own multiplier. Layout code works in virtual units of VW by VH.
    /// </summary>
    public static class UIScale
    {
        /// <summary>The "UI Scale" setting, on top of the resolution scale.</summary>
        public static float UserMultiplier = 1f;

        private static Matrix4x4 _saved = Matrix4x4.identity;

        /// <summary>Screen pixels per virtual unit.</summary>
        public static float Factor => Screen.height / 1080f * UserMultiplier;

        /// <summary>Screen width in virtual units.</summary>
        public static float VW => Screen.width / Factor;

        /// <summary>Screen height in virtual units.</summary>
        public static float VH => Screen.height / Factor;

        public static void Begin()
        {
            _saved = GUI.matrix;
            float s = Factor;
            GUI.matrix = _saved * Matrix4x4.Scale(new Vector3(s, s, 1f));
        }

        public static void End()
        {
            GUI.matrix = _saved;
        }
    }
}
