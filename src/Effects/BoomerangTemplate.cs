using UnityEngine;

namespace EvtaLix.Effects
{
    /// <summary>
    /// A shared, persistent object carrying a BoomerangRound, parked far out of view.
    /// </summary>
    internal static class BoomerangTemplate
    {
        private static GameObject template;

        public static GameObject Get()
        {
            if (template != null)
            {
                return template;
            }
            // It is created once and then reused. It has no parent, so its BoomerangRound stays
            // inert.
            template = new GameObject("Zen_BoomerangRound", typeof(BoomerangRound));
            // DontDestroyOnLoad keeps it alive across scene loads.
            Object.DontDestroyOnLoad(template);
            template.transform.position = new Vector3(0f, 100000f, 0f);
            return template;
        }
    }
}
