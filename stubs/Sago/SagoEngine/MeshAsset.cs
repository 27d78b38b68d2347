// Replacement of the maker's framework (SagoEngine.MeshAsset), written from the game's callers.
using UnityEngine;

namespace SagoEngine {
    public class MeshAsset : ScriptableObject {
        public Mesh Mesh;
    }
}
