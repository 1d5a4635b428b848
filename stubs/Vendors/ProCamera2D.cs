// Stand-in for the ProCamera2D camera asset; nothing is drawn, so the camera keeps only its settings.
using System;
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    public class ProCamera2D : MonoBehaviour
    {
        public float OffsetX;

        /// <summary>Recentres the camera on its targets; there is no view to move here.</summary>
        public void Reset(bool centerOnTargets = true, bool resetSize = true, bool resetExclusion = true)
        {
        }
    }

    public class ProCamera2DShake : MonoBehaviour
    {
        public void Shake(string presetName)
        {
            Console.Error.WriteLine("[shake] " + presetName);
        }
    }

    public class ProCamera2DZoomToFitTargets : MonoBehaviour
    {
        public void OnReset()
        {
        }
    }

    public class ProCamera2DNumericBoundaries : MonoBehaviour
    {
        public float BottomBoundary;
    }
}
