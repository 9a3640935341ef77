// The MultiplayerTest scene, built in code as its scene file holds it: its own network manager and
// player (moving with PlayerMovement, changing models with ClientData), the finish platform and cameras.
using Mirror.SimpleWeb;
using Multiplayer;
using Multiplayer.PlayerMovementControllers;
using UnityEngine;
using static Host.Build;

namespace Host
{
    public static class MultiplayerTestScene
    {
        public static void Build()
        {
            GameObject player = Prefab("Player", p =>
            {
                p.AddComponent<CharacterController>();
                Add<ClientData>(p);
                Add<PlayerMovement>(p);
                Add<JumpAndRunSuccess>(p);
                Add<PlayerCollision>(p);
                // Tagged HelperObject so that ClientData.ReplaceModel keeps them.
                Obj("PlayerCamera", p, "HelperObject").AddComponent<Camera>();
                Add<DisableCameraOnNonLocalPlayers>(p);
                var follow = Obj("Follow", p, "HelperObject");
                var lookAt = Obj("LookAt", p, "HelperObject");
                lookAt.transform.localPosition = new Vector3(0, 1.2f, 0);
                Add<AssignCinemachineFreeLookObjectsNetworkBehaviour>(p, "follow", follow.transform, "lookAt", lookAt.transform);
            });
            var manager = Obj("NetworkManager");
            Add<SimpleWebTransport>(manager);
            Add<MultiplayerNetworkManager>(manager, "playerPrefab", player);
            Add<StartServerClient>(Obj("StartServerClient"));

            var finish = Obj("FinishPlatform", null, "Finish");
            finish.transform.position = new Vector3(0, 0, 20);
            Add<Cinemachine.CinemachineFreeLook>(Obj("CinemachineFreeLook"));
            Camera();
        }
    }
}
