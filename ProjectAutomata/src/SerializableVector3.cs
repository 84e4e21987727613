/*
 * A serializable float triple that converts implicitly to and from Vector3, so it can be used
 * where a Vector3 is expected. ToString gives e.g. "[1, 2, 3]" for (1, 2, 3).
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata {
    [Serializable]
    public struct SerializableVector3 {
        public float x;
        public float y;
        public float z;

        public SerializableVector3(float rX, float rY, float rZ) {
            x = rX;
            y = rY;
            z = rZ;
        }

        public override string ToString() {
            return string.Format("[{0}, {1}, {2}]", x, y, z);
        }

        public static implicit operator Vector3(SerializableVector3 rValue) {
            return new Vector3(rValue.x, rValue.y, rValue.z);
        }

        public static implicit operator SerializableVector3(Vector3 rValue) {
            return new SerializableVector3(rValue.x, rValue.y, rValue.z);
        }
    }
}
