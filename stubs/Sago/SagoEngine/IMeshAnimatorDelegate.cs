// Replacement of the maker's framework (SagoEngine.IMeshAnimatorDelegate), written from the game's callers.
namespace SagoEngine {
    public interface IMeshAnimatorDelegate {
        void OnMeshAnimatorPlay(MeshAnimator animator);
        void OnMeshAnimatorFrame(MeshAnimator animator);
        void OnMeshAnimatorStop(MeshAnimator animator);
    }
}
