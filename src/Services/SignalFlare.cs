using UnityEngine;

namespace WeekendDropsUI.Services
{
    /// <summary>
    /// A red signal flare launched by the deploy pad: streaks up into the sky, drifts for
    /// a while and is removed when it burns out. It goes up wherever it was fired from.
    /// </summary>
    public class SignalFlare : MonoBehaviour
    {
        /// <summary>
        /// At most one flare is tracked. Launch clears the previous one before making the next.
        /// </summary>
        private static SignalFlare _current;

        private Transform _dot;
        private Renderer _rend;
        private Light _light;
        private Vector3 _origin;
        private Vector3 _drift;
        private float _born;

        private const float RiseTime = 1.25f; // seconds to reach the apex
        private const float ApexHeight = 95f; // metres above the pad at the top of the climb
        private const float FallSpeed = 2f;   // shallow sink while it hangs
        private const float Life = 40f;       // up + hang + fade
        private const float FadeTime = 5f;

        /// <summary>Launch a flare from a pad, starting slightly above the launch point.</summary>
        public static void Launch(Vector3 from)
        {
            Clear();
            var go = new GameObject("WD_SignalFlare");
            // The raised start matches the 1.5 m Update uses at t=0. Build still gets the pad
            // position as the origin for all later heights.
            go.transform.position = from + Vector3.up * 1.5f;
            _current = go.AddComponent<SignalFlare>();
            _current.Build(from);
        }

        public static void Clear()
        {
            if (_current != null)
            {
                // Destroy runs at the end of the frame. Nulling right away lets Launch store the
                // new flare at once.
                Destroy(_current.gameObject);
                _current = null;
            }
        }

        private void Build(Vector3 from)
        {
            _origin = from;
            _born = Time.time;
            // a touch of lateral drift so it doesn't hang straight overhead
            var rnd = Random.insideUnitCircle * 0.6f;
            _drift = new Vector3(rnd.x, 0f, rnd.y);

            Color red = new Color(1f, 0.15f, 0.05f);

            var dot = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            _dot = dot.transform;
            _dot.SetParent(transform, false);
            _dot.localScale = Vector3.one * 1.4f;
            _rend = dot.GetComponent<Renderer>();
            // The first shader found wins, tried in this order.
            Shader sh = Shader.Find("Particles/Standard Unlit") ?? Shader.Find("Sprites/Default") ?? Shader.Find("Standard");
            var mat = new Material(sh) { color = red };
            // Emission is set only where the shader has the property. Red × 5 makes the sphere
            // glow brighter than its base colour.
            if (mat.HasProperty("_EmissionColor"))
            {
                mat.EnableKeyword("_EMISSION");
                mat.SetColor("_EmissionColor", red * 5f);
            }
            _rend.material = mat;

            _light = gameObject.AddComponent<Light>();
            _light.type = LightType.Point;
            _light.color = red;
            _light.range = 45f;
            _light.intensity = 7f;

            Plugin.Log?.LogInfo($"[WeekendDrops] Supply Run: signal flare launched at ({from.x:F0}, {from.z:F0})");
        }

        // The material made in Build is not freed with the flare's GameObject.
        private void OnDestroy()
        {
            if (_rend != null) Destroy(_rend.material);
        }

        private void Update()
        {
            float t = Time.time - _born;
            if (t >= Life)
            {
                Clear();
                return;
            }
            float height;
            if (t < RiseTime)
            {
                // fast at first, slowing into the apex (ease-out)
                float p = 1f - (1f - t / RiseTime) * (1f - t / RiseTime);
                height = Mathf.Lerp(1.5f, ApexHeight, p);
                transform.position = _origin + Vector3.up * height;
            }
            else
            {
                float h = t - RiseTime;
                // After the apex it sinks 2 m/s with a 2 m floor. By 40 s, h = 38.75, so the
                // height is 95 − 77.5 = 17.5 m and the floor is not reached with these constants.
                height = Mathf.Max(2f, ApexHeight - h * FallSpeed);
                // Drift is up to 0.6 m/s sideways, so the flare ends at most about 23 m from
                // straight overhead.
                transform.position = _origin + Vector3.up * height + _drift * h;
            }
            // Perlin noise is about 0–1, so flicker runs about 0.7–1.3 and intensity about
            // 7.8–10.2.
            float flicker = 0.7f + Mathf.PerlinNoise(Time.time * 8f, 0f) * 0.6f;
            if (_light != null) _light.intensity = 5f + flicker * 4f;

            // fade out at the end
            float a = t > Life - FadeTime ? Mathf.Clamp01((Life - t) / FadeTime) : 1f;
            if (_rend != null)
            {
                Color c = _rend.material.color;
                c.a = a;
                _rend.material.color = c;
            }
        }
    }
}
