// Scene "Bridge": the navigator's scene controller under the world and the activities.
namespace Friends.Example {
    public static class BridgeScene {
        public const string Name = "Bridge";

        public static void Build() {
            Kit.Make("Bridge").Add<BridgeSceneController>("m_NextScene", "WorldScene");
        }
    }
}
