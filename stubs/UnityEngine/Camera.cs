// Stand-in for the Unity engine (UnityEngine): Camera (perspective and orthographic projection maths only, no rendering).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        internal static readonly List<Camera> cameras = new List<Camera>();
        public float fieldOfView = 60;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000;
        public int cullingMask = -1;
        public bool orthographic;
        public float orthographicSize = 5;

        public float aspect { get { return (float)Screen.width / Screen.height; } }

        /// <summary>The first active, enabled camera whose object is tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                cameras.RemoveAll(c => c.destroyed);
                return cameras.Find(c => c.enabled && c.tag == "MainCamera" && c.gameObject.activeInHierarchy);
            }
        }

        /// <summary>Half the height of the view at distance z in front of the camera.</summary>
        float HalfHeight(float z) { return orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2) * z; }

        /// <summary>Pixels (x, y) and distance z in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float h = HalfHeight(v.z);
            return new Vector3((v.x / (h * aspect) + 1) / 2 * Screen.width, (v.y / h + 1) / 2 * Screen.height, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            float h = HalfHeight(s.z);
            var v = new Vector3((s.x / Screen.width * 2 - 1) * h * aspect, (s.y / Screen.height * 2 - 1) * h, s.z);
            return transform.position + transform.rotation * v;
        }

        /// <summary>From the near plane through the screen point.</summary>
        public Ray ScreenPointToRay(Vector3 s)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(s.x, s.y, nearClipPlane));
            return new Ray(origin, orthographic ? transform.rotation * Vector3.forward : origin - transform.position);
        }
    }
}
