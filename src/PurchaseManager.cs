/*
 * Handles Android in-app purchases as a queue of transaction records, kept as XML in a file. A
 * purchase or a restore adds an unfinished record keyed by transaction ID. Next takes the first
 * unfinished record, asks Google Play to consume its product and posts its receipt to a purchase
 * server. A confirmed reply marks the record finished, saves it and reports its product ID through
 * PurchaseResult. An unconfirmed reply marks the record finished and moves on to the next one,
 * reporting an empty string once none is left, while a transport error or the 15-second timeout
 * reports an empty string. Initialize must run before any static call.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

public class PurchaseManager : MonoBehaviour
{
    private static PurchaseManager _instance;

    private static string IAP_SERVER = "http://purchase-server.example/tool/purchase.php";
    /// <summary>
    /// Sent to the server as the game field.
    /// </summary>
    public const int GAME_ID = 4;

    private class PurchaseData
    {
        /// <summary>
        /// True once the record has been processed, so that Next skips it.
        /// </summary>
        public bool _finished = false;
        /// <summary>
        /// Holds the purchase signature, which is sent to the server as the signature field.
        /// </summary>
        public string _eReceipt = string.Empty;
        public string _receipt = string.Empty;
        public string _tID = string.Empty;
        public string _pID = string.Empty;
    }

    //-----------------------
    private PurchaseData _currentData;
    /// <summary>
    /// Transaction records in insertion order; transaction IDs are unique within the list because
    /// AddPurchasedItem skips duplicates.
    /// </summary>
    private List<PurchaseData> _purchasedList = new List<PurchaseData>();
    private Dictionary<string, string> _post = new Dictionary<string, string>();
    /// <summary>
    /// True while no server registration is waiting for a reply; CheckTimeout and OnHttpResult both
    /// set it back to true, and only the first of them acts.
    /// </summary>
    private bool _registerFinished = true;
    //-----------------------

    public void Awake()
    {
        DontDestroyOnLoad( gameObject );
    }

    public static void Initialize()
    {
        if ( _instance == null )
        {
            _instance = FindObjectOfType( typeof( PurchaseManager ) ) as PurchaseManager;
            if ( _instance == null )
            {
                GameObject go = new GameObject( "PurchaseManager", typeof( PurchaseManager ) );
                _instance = go.GetComponent<PurchaseManager>();
            }

            // Connect also loads the saved records from file.
            _instance.Connect();
        }
    }

    public static event Action<string> PurchaseResult;
    public static event Action RestoreComplete;

    //------------------------------------------------------------------
    private void Save()
    {
        // Rewrites the whole file from the list on every save; null entries are left out.
        XmlDocument doc = new XmlDocument();

        XmlElement element = doc.CreateElement("purchase");
        doc.AppendChild(element);

        XmlElement list = (XmlElement)element.AppendChild(doc.CreateElement("list"));
        for (int i = 0; i < _purchasedList.Count; ++i)
        {
            if (_purchasedList[i] != null)
            {
                XmlElement item = (XmlElement)list.AppendChild(doc.CreateElement("item"));
                item.SetAttribute("e_receipt", _purchasedList[i]._eReceipt);
                item.SetAttribute("receipt", _purchasedList[i]._receipt);
                item.SetAttribute("tID", _purchasedList[i]._tID);
                item.SetAttribute("pID", _purchasedList[i]._pID);
                // bool.ToString gives True or False, which Convert.ToBoolean reads back in Load.
                item.SetAttribute("finish", _purchasedList[i]._finished.ToString());
            }
        }

        Debug.Log("purchase save : " + doc.OuterXml);
        Util.WriteStringToFile(doc.OuterXml, "esave_p.dat");
    }

    public void Load()
    {
        // The list is cleared first, so a missing file leaves it empty rather than stale.
        _purchasedList.Clear();

        string xml = Util.ReadStringFromFile("esave_p.dat");
        if (xml == null)
        {
            print("load purchase fail");
            return;
        }

        Debug.Log("purchase load : " + xml);

        XmlDocument doc = new XmlDocument();
        // With no resolver, external DTDs and entities are not fetched while parsing.
        doc.XmlResolver = null;
        doc.LoadXml(xml);

        XmlElement element = doc["purchase"];

        XmlElement list = element["list"];
        foreach (XmlElement item in list.GetElementsByTagName("item"))
        {
            string receipt = item.GetAttribute("receipt");
            string tID = item.GetAttribute("tID");
            string pID = item.GetAttribute("pID");
            bool finished = Convert.ToBoolean(item.GetAttribute("finish"));
            string eReceipt = item.GetAttribute("e_receipt");

            // Goes through the duplicate check, so a repeated transaction ID keeps only the first
            // record.
            AddPurchasedItem(eReceipt, receipt, tID, pID, finished);
        }
    }

    private void AddPurchasedItem(string receipt, string tID, string pID, bool finished)
    {
        // Rejects an empty transaction ID, then stores the record with an empty signature.
        if (tID == string.Empty)
        {
            Debug.LogError("Transection ID is empty!!");
            return;
        }

        Debug.Log("AddPurchasedItem " + tID);
        AddPurchasedItem(string.Empty, receipt, tID, pID, finished);
    }

    private void AddPurchasedItem(string eReceipt, string receipt, string tID, string pID, bool finished)
    {
        // A repeated transaction ID is ignored, and the existing record keeps its finished flag.
        for (int i = 0; i < _purchasedList.Count; ++i)
        {
            if (_purchasedList[i]._tID.Equals(tID))
            {
                Debug.Log("Same Transaction ID");
                return;
            }
        }

        Debug.Log("AddPurchasedItem " + tID);

        PurchaseData data = new PurchaseData();
        data._eReceipt = eReceipt;
        data._receipt = receipt;
        data._tID = tID;
        data._pID = pID;
        data._finished = finished;
        _purchasedList.Add(data);
    }

    private PurchaseData GetPurchasedItem(string tID)
    {
        Debug.Log("GetPurchasedItem " + tID);
        for (int i = 0; i < _purchasedList.Count; ++i)
        {
            if (_purchasedList[i]._tID.Equals(tID))
            {
                return _purchasedList[i];
            }
        }

        return null;
    }

    public static bool Next()
    {
        // The record in progress is closed before the next one is chosen, whether or not the
        // server confirmed it.
        if (_instance._currentData != null)
        {
            _instance._currentData._finished = true;
            _instance._currentData = null;
        }

        if (_instance._purchasedList.Count == 0)
        {
            return false;
        }

        // Picks the first unfinished record: with A finished and B and C unfinished, B is chosen
        // and C waits for a later call.
        for (int i = 0; i < _instance._purchasedList.Count; ++i)
        {
            PurchaseData data = _instance._purchasedList[i];
            if (data == null)
            {
                continue;
            }

            if (data._finished)
            {
                continue;
            }

            _instance._currentData = data;
            break;
        }

        if (_instance._currentData == null)
        {
            return false;
        }

        // Consumption and server registration start together; the server reply arrives in
        // OnHttpResult.
        _instance.Consume(_instance._currentData._tID, _instance._currentData._pID);
        _instance.RegistToServerAndroid(_instance._currentData);
        return true;
    }

    //app entry init
    private void Connect()
    {
        Debug.Log("purchase init");

        // Subscribes only while the client is not connected; OnBillingConnected removes itself
        // once setup reports back.
        if (!AndroidInAppPurchaseManager.Client.IsConnected)
        {
            AndroidInAppPurchaseManager.ActionBillingSetupFinished += OnBillingConnected;
            AndroidInAppPurchaseManager.Client.Connect();
        }

        Load();
    }

    public static void Restore()
    {
        _instance.Load();
        _instance.RestorePurchases();
    }

    public static void Purchase(string SKU)
    {
        // In the Windows editor the purchase succeeds at once with the SKU, skipping billing and
        // the server.
        if (Application.platform == RuntimePlatform.WindowsEditor)
        {
            PurchaseResult(SKU);
        }
        else
        {
            AndroidInAppPurchaseManager.ActionProductPurchased += _instance.OnProductPurchased;
            AndroidInAppPurchaseManager.Client.Purchase(SKU);
        }

    }

    private void RestorePurchases()
    {
        // Only items in the purchased state become records, all of them unfinished; an empty order
        // ID falls back to the purchase time as the transaction ID. RestoreComplete is raised here
        // only when the client is not connected.
        if (AndroidInAppPurchaseManager.Client.IsConnected)
        {
            GooglePurchaseTemplate purchase = null;
            List<GooglePurchaseTemplate> purchased = AndroidInAppPurchaseManager.Client.Inventory.Purchases;
            for (int i = 0; i < purchased.Count; ++i)
            {
                purchase = purchased[i];
                if (purchase != null)
                {
                    Debug.Log("Purcahsed product ==================================>");
                    Debug.Log("Token : " + purchase.Token);
                    Debug.Log("Json : " + purchase.OriginalJson);
                    Debug.Log("Signature : " + purchase.Signature);
                    Debug.Log("SKU : " + purchase.SKU);
                    Debug.Log("State : " + purchase.State.ToString());

                    if (purchase.State == GooglePurchaseState.PURCHASED)
                    {
                        if (purchase.OrderId.Length > 0)
                        {
                            AddPurchasedItem(purchase.Signature, purchase.OriginalJson, purchase.OrderId, purchase.SKU, false);
                        }
                        else
                        {
                            AddPurchasedItem(purchase.Signature, purchase.OriginalJson, Convert.ToString(purchase.Time), purchase.SKU, false);
                        }
                    }
                }
            }
        }
        else
        {
            if (RestoreComplete != null)
            {
                RestoreComplete();
            }
        }
    }

    //Event Handlers

    private void OnBillingConnected(BillingResult result)
    {
        AndroidInAppPurchaseManager.ActionBillingSetupFinished -= OnBillingConnected;

        if (result.IsSuccess)
        {
            Debug.Log("Google purchase init success");
            AndroidInAppPurchaseManager.Client.RetrieveProducDetails();
            AndroidInAppPurchaseManager.ActionRetrieveProducsFinished += OnRetrieveProductsFinished;
        }
        else
        {
            Debug.Log("Google purchase init failed");
        }

        Debug.Log("Connection Responce: " + result.Response.ToString() + " " + result.Message);

        // Raised whether setup succeeded or failed.
        if (RestoreComplete != null)
        {
            RestoreComplete();
        }
    }

    private void OnRetrieveProductsFinished(BillingResult result)
    {
        AndroidInAppPurchaseManager.ActionRetrieveProducsFinished -= OnRetrieveProductsFinished;

        //we succeed to connect to the bill service
        if (result.IsSuccess)
        {
            Debug.Log("Billing init complete inventory contains: " + AndroidInAppPurchaseManager.Client.Inventory.Products.Count + " products");
        }

        Debug.Log("Connection Response: " + result.Response.ToString() + " " + result.Message);
    }

    private void OnProductPurchased(BillingResult result)
    {
        AndroidInAppPurchaseManager.ActionProductPurchased -= OnProductPurchased;

        if (result.IsSuccess)
        {
            Debug.Log("Product Purchased : " + result.Purchase.SKU + "\n Full Response: " + result.Purchase.OriginalJson);
            OnProcessingPurchasedProduct(result.Purchase);
        }
        else
        {
            Debug.Log("Product Purchase Failed : " + result.Response.ToString() + " " + result.Message);
            if (PurchaseResult != null)
            {
                // An empty string in PurchaseResult signals failure throughout this class.
                PurchaseResult(string.Empty);
            }
        }

        Debug.Log("Purchased Responce: " + result.Response.ToString() + " " + result.Message);
    }

    private void OnProcessingPurchasedProduct(GooglePurchaseTemplate Purchase)
    {
        Debug.Log("Purchased ==================================>");
        Debug.Log("OrderId : " + Purchase.OrderId);
        Debug.Log("Json : " + Purchase.OriginalJson);
        Debug.Log("PayLoad : " + Purchase.DeveloperPayload);
        Debug.Log("SKU : " + Purchase.SKU);
        Debug.Log("Signature : " + Purchase.Signature);
        Debug.Log("Token : " + Purchase.Token);

        if (Purchase.OrderId != null && Purchase.OrderId.Length > 0)
        {
            AddPurchasedItem(Purchase.Signature, Purchase.OriginalJson, Purchase.OrderId, Purchase.SKU, false);
        }
        else
        {
            AddPurchasedItem(Purchase.Signature, Purchase.OriginalJson, Convert.ToString(Purchase.Time), Purchase.SKU, false);
        }

        // Clears any record in progress so that Next does not mark it finished, then saves the new
        // record before processing starts.
        _currentData = null;
        Save();
        Next();
    }

    public void Consume(string tID, string pID)
    {
        Debug.Log("Consume : " + pID);

        GooglePurchaseTemplate purchase = null;

        List<GooglePurchaseTemplate> purchased = AndroidInAppPurchaseManager.Client.Inventory.Purchases;
        for (int i = 0; i < purchased.Count; ++i)
        {
            purchase = purchased[i];
            // Consumes the first inventory entry in the purchased state whose SKU matches the
            // product ID.
            if (purchase != null && purchase.State == GooglePurchaseState.PURCHASED && purchase.SKU.Equals(pID))
            {
                AndroidInAppPurchaseManager.ActionProductConsumed += OnProductConsumed;
                AndroidInAppPurchaseManager.Client.Consume(pID);
                break;
            }
        }
    }

    private void OnProductConsumed(BillingResult result)
    {
        AndroidInAppPurchaseManager.ActionProductConsumed -= OnProductConsumed;

        if (result.IsSuccess)
        {
            Debug.Log("Product consume success");
        }
        else
        {
            Debug.Log("Product Cousume Failed : " + result.Response.ToString() + " " + result.Message);
        }

        Debug.Log("Cousume Responce: " + result.Response.ToString() + " " + result.Message);
    }

    private void RegistToServerAndroid(PurchaseData data)
    {
        Debug.Log("RegistToServer" + Environment.NewLine + data._receipt);

        // The form is rebuilt for each request; signature carries the purchase signature, and
        // receipt carries its JSON.
        _post.Clear();
        _post.Add("game", GAME_ID.ToString());
        _post.Add("market", "2");
        _post.Add("price", "2");
        _post.Add("receipt", data._receipt);
        _post.Add("signature", data._eReceipt);
        _post.Add("t_id", data._tID);
        _post.Add("p_id", data._pID);

        // The timeout starts before the post, so _registerFinished is already false when a reply
        // arrives.
        StartCoroutine(CheckTimeout(data));

        HttpManager.Post(-1, IAP_SERVER, _post, OnHttpResult);
    }

    private IEnumerator CheckTimeout(PurchaseData data)
    {
        _registerFinished = false;

        //timeout : 15s
        yield return new WaitForSecondsRealtime(15);

        if (!_registerFinished)
        {
            _registerFinished = true;

            if (PurchaseResult != null)
            {
                PurchaseResult(string.Empty);
            }
        }
    }

    private void FinishPurchase(PurchaseData data)
    {
        // Keeps one record from being reported twice.
        if (data._finished)
        {
            return;
        }
        
        data._finished = true;
        Save();

        if (PurchaseResult != null)
        {
            PurchaseResult(data._pID);
        }
    }

    private PurchaseData GetPurchase(string tID)
    {
        foreach (PurchaseData data in _purchasedList)
        {
            if (data != null && data._tID == tID)
            {
                return data;
            }
        }

        return null;
    }

    private void OnHttpResult(int id, HttpManager.HttpParam result)
    {
        // A reply that arrives after the timeout, or when no registration is pending, is dropped.
        if (_registerFinished)
        {
            return;
        }

        if (result._error)
        {
            _registerFinished = true;

            if (PurchaseResult != null)
            {
                PurchaseResult(string.Empty);
            }

            return;
        }

        // Replies shorter than five characters are ignored, which leaves the timeout to report
        // failure.
        if (result._result.Length < 5)
        {
            return;
        }

        NanoXMLDocument doc = new NanoXMLDocument(result._result);
        if (doc == null)
        {
            return;
        }

        if (doc.RootNode == null)
        {
            return;
        }

        // The root node of the reply carries msg and the transaction and product IDs; the record
        // is looked up by transaction ID.
        int msg = doc.RootNode.GetAttributeInt("msg");
        string tID = doc.RootNode.GetAttributeText("t_id");
        string pID = doc.RootNode.GetAttributeText("p_id");

        _registerFinished = true;
        PurchaseData data = GetPurchase(tID);
        // A positive multiple of three, such as 3 or 6, confirms the purchase; 0, 4 or a negative
        // value marks the record finished without reporting it and moves on to the next record.
        if (msg > 0 && (msg % 3) == 0)
        {
            FinishPurchase(data);
        }
        else
        {
            data._finished = true;
            Save();

            // An empty result is reported only when no unfinished record is left to try.
            if (!Next() && PurchaseResult != null)
            {
                PurchaseResult(string.Empty);
            }
        }
    }

}
