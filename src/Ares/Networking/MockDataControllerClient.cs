
namespace LansaLix.Ares.Networking {
    /// <summary>
    /// Manages the currently local client's mock http data
    /// Note: This (and extensions of it), connect to and modify data on this client, and are not tied to a dedicated server 
    /// For offline runs, it is expected that player saves are locally stored
    /// For online runs, mock http data is persistant
    /// </summary>
    public class MockDataControllerClient : MockDataController {
        MessagingSystem.State messaging;

        public MockDataControllerClient(SharedDataLoader.AssetLibrary setAssetLibrary, MessagingSystem.State setMessaging, string setRootSaveDirOverride = "") 
            : base(setAssetLibrary, setRootSaveDirOverride) {
            messaging = setMessaging;
        }

        private abstract class InternalMessageOutgoing {
            public string message = "sendmessage";
            public string text = "";
        }
    }
}
