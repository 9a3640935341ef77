/*
 * Runs a networked marketplace showcase. On the server it repeatedly fetches listings, picks the
 * cheapest, the most expensive, some random entries and one fixed-id selection, and writes each as
 * a JSON string into a SyncVar. Each client's SyncVar hook parses that string and pushes the
 * entries onto the matching array of CybeLorHolder objects. On clients, Update shows the buy
 * canvas while a static currentCybeLorHolder is set, fills its text from metadata parsed in Awake,
 * and starts a purchase on the F key. The purchase result comes back as JSON to OnCybeLorBought,
 * which posts a chat message.
 */
using System.Linq;
using Multiplayer.Lobby;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Testing.TorreRaMarketplace {
    public class TorreRaUI : NetworkBehaviour {
        /// <summary>
        /// Holder whose listing is currently offered for purchase; while null the buy canvas is
        /// hidden and Update does nothing else.
        /// </summary>
        public static CybeLorHolder currentCybeLorHolder;

        [SerializeField] private TextAsset torreraMetadata;
        /// <summary>
        /// Each synced string holds a JSON TorreRaShowcase written by the server, and its hook
        /// rebuilds the matching static array and holder objects on clients. An empty string is
        /// read as no entries.
        /// </summary>
        [SyncVar(hook = nameof(OnTorreRaLowPriceChange))] private string torreraLowPriceString;
        [SyncVar(hook = nameof(OnTorreRaRandomPriceChange))] private string torreraRandomPriceString;
        [SyncVar(hook = nameof(OnTorreRaHighPriceChange))] private string torreraHighPriceString;
        [SyncVar(hook = nameof(OnTorreRaFirstMintedChange))] private string torreraFirstMintedString;

        [SerializeField] private GameObject[] cybeLorHoldersLowPriceObjects;
        [SerializeField] private GameObject[] cybeLorHoldersRandomPriceObjects;
        [SerializeField] private GameObject[] cybeLorHoldersHighPriceObjects;
        [SerializeField] private GameObject[] cybeLorHoldersFirstMintedObjects;

        [Header("TorreRa UI")]
        [SerializeField] private GameObject torreRaUICanvas;
        [SerializeField] private Text torreraBuyInfoText;
        [SerializeField] private Text torreraMetadataInfoText;


        /// <summary>
        /// Static copies of the latest data; the showcase arrays stay null until the hook for each
        /// has run once.
        /// </summary>
        public static TorreRaUI instance { get; private set; }
        public static TorreRaMetadata torreRaMetadata { get; private set; }
        public static TorreRaListed torreRaListed { get; private set; }
        public static TorreRaListed.CybeLorListed[] torreRaLowPrice { get; private set; }
        public static TorreRaListed.CybeLorListed[] torreRaRandomPrice { get; private set; }
        public static TorreRaListed.CybeLorListed[] torreRaHighPrice { get; private set; }
        public static TorreRaListed.CybeLorListed[] torreRaFirstMinted { get; private set; }



        [System.Serializable]
        public struct TorreRaMetadata {
            [System.Serializable]
            public struct Cybelor {
                public int id;
                public string name;
                public string type;
                public string arweaveId;
                public string image;
                public string[] traits;
                public override string ToString() {
                    return JSON.stringify(this);
                }
            }
            public Cybelor[] torrera;

            /// <summary>
            /// Linear search; when no entry has the id, FirstOrDefault returns a default struct
            /// whose name, type and traits are null.
            /// </summary>
            public Cybelor get(int id) {
                return torrera.Where(x => x.id == id).FirstOrDefault();
            }

            /// <summary>
            /// Matches on the id's decimal text, so "7" finds id 7 but "07" finds nothing.
            /// </summary>
            public Cybelor get(string id) {
                return torrera.Where(x => x.id.ToString().Equals(id)).FirstOrDefault();
            }
        }

        [System.Serializable]
        public class TorreRaListed {
            [System.Serializable]
            public struct CybeLorListed {
                public string budId;
                public long amount;
                public string owner;
                public int slot;
            }

            public long totalAmount;
            public int totalListings;
            public CybeLorListed[] listings = null;
        }

        [System.Serializable]
        public struct TorreRaShowcase {
            public TorreRaListed.CybeLorListed[] torrera;
            public TorreRaShowcase(TorreRaListed.CybeLorListed[] listings) {
                torrera = listings;
            }
        }

        [System.Serializable]
        public struct CybeLorBoughtData {
            public string txHash;
            public string lovelace;
            public int budId;

            /// <summary>
            /// Integer division truncates, so lovelace "2500000" gives 2. The string must parse as
            /// a long, or this throws.
            /// </summary>
            public int ada() {
                return (int) (long.Parse(lovelace) / 1000000);
            }
        }


        public const string API_TORRERA_LISTING = "https://torrera.io/api/v2/listings";


        /// <summary>
        /// Resets the static listing to null and parses the bundled metadata asset, which Update
        /// later searches by id.
        /// </summary>
        private void Awake() {
            instance = this;
            torreRaListed = null;
            torreRaMetadata = JSON.parse<TorreRaMetadata>(torreraMetadata.text);
        }

        private void Start() {
            // Only the server fetches; clients receive the results through the SyncVars. Each
            // interval tick refetches and then rebuilds the showcase strings.
            if (isServer) {
                HelperFunction.Interval(30f, () => {
                    fetchListings(SetCybeLorShowcase);
                });
            }
        }

        private void Update() {
            // The buy UI is client-side only, so a dedicated server skips all of this.
            if (!isClient) return;
            bool buyingUIActive = currentCybeLorHolder != null;
            torreRaUICanvas.SetActive(buyingUIActive);
            if (!buyingUIActive) return;
            int budId = currentCybeLorHolder.cybelorID;
            var metadata = torreRaMetadata.get(budId);
            string formattedPrice = CybeLorHolder.adaPriceFormat(currentCybeLorHolder.cybeLorPrice);
            // Traits are null when the id is missing from the metadata, so an empty list is used
            // instead.
            string joinedTraits = string.Join(", ", metadata.traits ?? new string[0]);
            torreraBuyInfoText.text = $"Cybelor #{budId} - {formattedPrice}".ToUpper();
            torreraMetadataInfoText.text = $"#{budId} - {metadata.type} ({joinedTraits})".ToUpper();
            // GetKeyDown fires once per press, so holding F does not repeat the purchase.
            if (Input.GetKeyDown(KeyCode.F)) {
                BuyCybeLor(budId);
                Debug.Log("Buying bud " + budId + "for " + currentCybeLorHolder.cybeLorPriceLovelace);
            }
        }

        private void BuyCybeLor(int budId) {
			ExternStaticFunctions.WebGLMethod(delegate {
                // Passes this object's name and the callback method's name so the result can be
                // returned to OnCybeLorBought as a JSON string.
                ExternStaticFunctions.BuyCybeLor(budId, gameObject.name, nameof(OnCybeLorBought));
			});
        }

        public void OnCybeLorBought(string result) {
            Debug.Log("OnCybeLorBought " + result);
            // Expects txHash, lovelace and budId fields. The price is converted to whole units by
            // ada() before formatting.
            var msg = JSON.parse<CybeLorBoughtData>(result);
            string price = CybeLorHolder.adaPriceFormat(msg.ada());
            var chatMessage = new LobbyChat.Message();
            chatMessage.color = new Color(.1f, .9f, .1f);
            chatMessage.sender = "[Server]";
            chatMessage.text = $"{LobbyClient.playerNameStatic} bought #{msg.budId} for {price}";
            LobbyChat.instance.ClientMessage(chatMessage);
        }

        private void setGameObjectsActive(GameObject[] objects, bool active) {
            foreach (var x in objects) {
                x.SetActive(active);
            }
        }

        [Server]
        private void SetCybeLorShowcase() {
            // Every selection sorts or filters the same fetched array. Take returns fewer items
            // when there are fewer listings, for example 4 listings give 4 low-price and 3
            // high-price entries.
            var data = torreRaListed.listings;
            var lowPrice = data.OrderBy(x => x.amount).Take(10).ToArray();
            var highPrice = data.OrderByDescending(x => x.amount).Take(3).ToArray();
            // The random picks come from the full array, so they can repeat entries already in the
            // cheap or expensive selections.
            var randomPrice = HelperFunction.RandomArrayElements(data, 5);
            // Keeps only listings whose budId equals this fixed id. When none match, the synced
            // string becomes empty rather than an empty JSON array.
            var earlyBirdPrice = data.Where(x => x.budId == "6206").ToArray();

            // Assigning the SyncVars sends the new JSON to clients, and their hooks then rebuild
            // the holders.
            torreraLowPriceString = JSON.stringify(new TorreRaShowcase(lowPrice));
            torreraHighPriceString = JSON.stringify(new TorreRaShowcase(highPrice));
            torreraRandomPriceString = JSON.stringify(new TorreRaShowcase(randomPrice));
            torreraFirstMintedString = earlyBirdPrice.Length > 0 ? JSON.stringify(new TorreRaShowcase(earlyBirdPrice)) : "";
        }

        [Server]
        private void fetchListings(System.Action OnFetched) {
            Debug.Log("Fetching torrera listings");
            Networking.Fetch(API_TORRERA_LISTING, res => {
                // The parsed listing replaces the previous one before the callback reads it. On
                // error nothing is replaced and the callback is not called, so clients keep the
                // last showcase.
                torreRaListed = JSON.parse<TorreRaListed>(res);
                Debug.Log("Fetched listings");
                OnFetched.Invoke();
            }, err => {
                Debug.LogError(err);
            }, "GET", null);
        }

        #region TorreRa-MarketPlace
        private void OnTorreRaLowPriceChange(string oldValue, string newValue) {
            torreRaLowPrice = TorreRaShowCase(cybeLorHoldersLowPriceObjects, newValue);
        }

        private void OnTorreRaRandomPriceChange(string oldValue, string newValue) {
            torreRaRandomPrice = TorreRaShowCase(cybeLorHoldersRandomPriceObjects, newValue);
        }

        private void OnTorreRaHighPriceChange(string oldValue, string newValue) {
            torreRaHighPrice = TorreRaShowCase(cybeLorHoldersHighPriceObjects, newValue);
        }
        
        private void OnTorreRaFirstMintedChange(string oldValue, string newValue) {
            torreRaFirstMinted = TorreRaShowCase(cybeLorHoldersFirstMintedObjects, newValue);
        }

        private TorreRaListed.CybeLorListed[] TorreRaShowCase(GameObject[] gameObjectArrayRef, string newValue) {
            // An empty value becomes an empty array instead of being parsed.
            var arrayRef = newValue == "" ? new TorreRaListed.CybeLorListed[0] : JSON.parse<TorreRaShowcase>(newValue).torrera.ToArray();
            // Only as many holders are filled as both arrays allow. With 3 holders and 10
            // listings, the first 3 holders get data and the other 7 listings are only returned.
            // Surplus holders keep whatever data they had before.
            int length = Mathf.Min(gameObjectArrayRef.Length, arrayRef.Length);
            for (int i = 0; i < length; i++) {
                GameObject torreRa = gameObjectArrayRef[i];
                var data = arrayRef[i];
                torreRa.GetComponent<CybeLorHolder>().setData(data);
            }
            // Returns every parsed entry, not just the ones placed on holders.
            return arrayRef;
        }
        #endregion
    }
}
