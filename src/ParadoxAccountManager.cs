/*
 * Keeps the game's save files in step with a per-platform cloud blob on a remote account service,
 * and handles account registration, login, password reset and telemetry posting. SyncCloud drives
 * the sync. It downloads the cloud blob through GetCloudSave and compares that blob's SHA-256 hash
 * with the hash recorded at the last successful upload. If they match it uploads the local files;
 * if not, it hands over to the cloud save panel. Any request that fails with a session error goes
 * through CheckSession, which logs in again from the stored credentials or opens the login popup,
 * then retries once more. Shared state lives in the shared save's account record (email, password
 * hash, token) and in the coroutine guard flags.
 */
using System.Collections;
using System.Collections.Generic;
using BestHTTP;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using static PrilalioTelemetry;
using Priority_Queue;
using SaveData;
using UnityEngine;
using NullValueHandling = Newtonsoft.Json.NullValueHandling;

public class ParadoxAccountManager : MonoBehaviour {

	private class RegisterJson
	{
		public string email;
		public string password;
		public Details details = new Details();

		public class Details
		{
			public string language;
			public string country;
			public string dateOfBirth;
		}
    }

    private class PasswordResetJson
    {
        public string email;
        public string emailTemplate;
    }

    public class GetCloudSaveResult {
		public SaveManager.SaveFileCollection files;
		public JsonResponse status;
    }

    public class JsonResponse
    {
        public string result;
        public string errorCode;
        public string errorMessage;
    }
    public class RegisterResponse : JsonResponse
    {
        public string id;
    }

    public class LoginResponse : JsonResponse
    {
        public Session session;
        public long id;

        public class Session
        {
            public string userid;
            public string token;
            public string timestamp;
        }
    }

    public const bool sandbox = false;

    /// <summary>
    /// Doubled braces are string.Format escapes, so the header value is a JSON object holding the
    /// base64 email and the salted password hash.
    /// </summary>
    private const string hawkAuthFormat = "{{\"hawkb64\":{{\"email\":\"{0}\", \"sha256(password+salt)\":\"{1}\"}}}}";
    private const string sessionAuthFormat = "{{\"session\":{{\"token\":\"{0}\"}}}}";

    private const string userAgent = "KoPP2/0.0";

    private static ParadoxAccountManager _instance;

    /// <summary>
    /// Guard flags keep a second SyncCloud or UploadSavesToCloud from starting while one is already
    /// waiting on the network.
    /// </summary>
    private bool syncCloudRunning;
    private bool uploadSavesToCloudRunning;
    /// <summary>
    /// Starts at MinValue so the first changed save after launch qualifies for an upload at once.
    /// </summary>
    private DateTime lastCloudUpload = DateTime.MinValue;

    private string RegisterURL {
        get {
            return "https://api.accounts.example/accounts";
        }
    }

    private string LoginURL {
        get {
            return "https://api.accounts.example/accounts/sessions/KoPP2";
        }
    }

    private string PasswordResetURL {
        get {
            return "https://api.accounts.example/accounts/password-reset";
        }
    }

    private string CloudUrlFormat {
        get {
            return "https://api.accounts.example/storage/blob/specific/KoPP2/{0}";
        }
    }

    /// <summary>
    /// The same account gets a separate cloud blob for PC and mobile.
    /// </summary>
    private string CloudURL {
        get {
            return string.Format(CloudUrlFormat, GameManager.Instance.IsPC ? "save_pc" : "save_mobile");
        }
    }

    private string TelemetryURL {
        get {
            return "https://telemetry.accounts.example/kopp2";
        }
    }

    public static ParadoxAccountManager Instance {
        get {
            return _instance;
        }
    }

    private void Awake() {
        _instance = this;
    }

    /// <summary>
    /// Auto-sync stops while there is no shared save or the player has opted out of the account.
    /// </summary>
    private void Update() {
        if (SaveManager.Instance.SharedSave == null || SaveManager.Instance.SharedSave.ParadoxAccount.OptOut) {
            return;
        }

        var now = DateTime.UtcNow;

        if (SaveManager.SaveHasChanged && now - lastCloudUpload > TimeSpan.FromMinutes(5)) {
            // Pushing the timestamp back by 4:40 rather than setting it to now means a failed sync
            // is retried after 20 seconds, not 5 minutes. For example, a sync starting at 12:00:00
            // records 11:55:20, so the next check passes at 12:00:20. A successful upload resets
            // it to the real time.
            lastCloudUpload = now.Subtract(new TimeSpan(0, 4, 40));
            DoCloudSync();
        }
    }

    public void DoCloudSync() {
        if (SaveManager.Instance.SharedSave.ParadoxAccount.OptOut) {
            return;
        }

        StartCoroutine(SyncCloud());
    }

    /// <summary>
    /// The coroutine returns at once if a sync is already running, so repeated calls from Update or
    /// the UI do not stack.
    /// </summary>
    IEnumerator SyncCloud() {
        if (syncCloudRunning) {
            yield break;
        }

        syncCloudRunning = true;

        AsyncValue<GetCloudSaveResult> result = new AsyncValue<GetCloudSaveResult>();
        yield return StartCoroutine(GetCloudSave(result));
        GetCloudSaveResult data = result.data;

        // GetCloudSave always fills status, so these reads cannot meet a null status.
        string errorCode = data.status.errorCode;

        string localHash = SaveManager.Instance.SharedSave.CloudSaveHash;
        string cloudSaveHash;
        // On success the cloud hash is the one GetCloudSave computed over the downloaded bytes.
        if (data.status.result == "OK") {
            cloudSaveHash = data.files.general.CloudSaveHash;
        } else if (errorCode == "not-found") {
            // With no blob in the cloud, both hashes are set empty so the comparison below forces
            // a first upload.
            localHash = cloudSaveHash = string.Empty;
        } else if (errorCode == "save-too-new" || errorCode == "save-is-corrupt") {
            // Any non-empty text works here: it only has to differ from the local hash so the
            // player is asked instead of the cloud blob being overwritten.
            cloudSaveHash = "not the same as cloud"; // meaning it's not empty
        } else {
            syncCloudRunning = false;
            yield break;
        }

        // Equal hashes mean the cloud still holds exactly what this device last uploaded, so the
        // local files can safely replace it.
        if (cloudSaveHash == localHash) {
            AsyncValue<JsonResponse> upResult = new AsyncValue<JsonResponse>();
            yield return StartCoroutine(UploadSavesToCloud(upResult));
        } else {

            // The coroutine waits frame by frame until the panel moves to another state, and only
            // then clears the guard.
            ScreenHelper.Instance.Trigger(PanelStates.CloudSave);
            while (ScreenHelper.Instance.CurrentPanelState == PanelStates.CloudSave) {
                yield return null;
            }
        }

        syncCloudRunning = false;
    }

    public IEnumerator Register(
		AsyncValue<RegisterResponse> registerResponse, 
		string email, string password,
		string countryCode = "fi", string dateOfBirth = "1980-07-23") {
        RegisterJson registerJson = new RegisterJson();
        registerJson.email = email;
        registerJson.password = password;
        registerJson.details.country = countryCode;
        registerJson.details.dateOfBirth = dateOfBirth;
        registerJson.details.language = "en";

        HTTPRequest request = new HTTPRequest(new Uri(RegisterURL), HTTPMethods.Post);

        request.SetHeader("User-Agent", userAgent);
        var settings = JsonSettings();
        var json = JsonConvert.SerializeObject(registerJson, Formatting.None, settings);
        
        request.RawData = Encoding.UTF8.GetBytes(json);

        request.Send();

        yield return StartCoroutine(request);

        var response = request.Response;
        try {
            string strData = response.DataAsText;
            registerResponse.data = JsonConvert.DeserializeObject<RegisterResponse>(strData, settings);
        } catch (Exception e) {
            registerResponse.data = new RegisterResponse();
            registerResponse.data.result = "Failure";
            registerResponse.data.errorCode = "unknown_error";
        }
    }

    public IEnumerator Login(string email, string password, bool passwordIsHashed, AsyncValue<LoginResponse> loginResponse) {

        // The email is sent base64-encoded inside the header JSON.
        string base64email = Convert.ToBase64String(Encoding.UTF8.GetBytes(email));

        // Stored credentials are already hashed, which is why CheckSession passes true and the
        // hash is not salted twice.
        if (!passwordIsHashed) {
            string passWithSalt = password + "PEPPER_PLACEHOLDER";
            byte[] passBytes = Encoding.UTF8.GetBytes(passWithSalt);
            password = ComputeHash(passBytes);
        }

        HTTPRequest request = new HTTPRequest(new Uri(LoginURL), HTTPMethods.Put);
        // The credentials travel only in the Authorization header. The PUT has no body.
        request.SetHeader("Authorization", string.Format(hawkAuthFormat, base64email, password));
        request.SetHeader("User-Agent", userAgent);
        request.Send();

        yield return StartCoroutine(request);

        HTTPResponse response = request.Response;

        try {
            string strData = response.DataAsText;
            JsonSerializerSettings settings = JsonSettings();
            loginResponse.data = JsonConvert.DeserializeObject<LoginResponse>(strData, settings);
        } catch (Exception e) {
            loginResponse.data = new LoginResponse();
            loginResponse.data.result = "Failure";
            loginResponse.data.errorCode = "unknown_error";
            // After a parse failure the stored account is left untouched.
            yield break;
        }

        // The hash, not the plain password, is persisted, together with the session token that
        // every cloud request sends.
        if (loginResponse.data != null && loginResponse.data.result == "OK") {
            StatsCenter.LoggedInToParadoxAccount();
            ParadoxAccount account = SaveManager.Instance.SharedSave.ParadoxAccount;
            account.Email = email;
            account.PasswordHash = password;
            account.Token = loginResponse.data.session.token;
            account.Id = loginResponse.data.session.userid;
            SaveManager.Instance.SaveSharedToDisk(false);
        }
    }

    public IEnumerator RequestPasswordReset(
        AsyncValue<JsonResponse> jsonResponse,
        string email) {
        PasswordResetJson resetJson = new PasswordResetJson();
        resetJson.email = email;
        resetJson.emailTemplate = string.Empty;

        HTTPRequest request = new HTTPRequest(new Uri(PasswordResetURL), HTTPMethods.Post);

        request.SetHeader("User-Agent", userAgent);
        request.SetHeader("Content-Type", "application/json");
        var settings = JsonSettings();
        var json = JsonConvert.SerializeObject(resetJson, Formatting.None, settings);
        
        request.RawData = Encoding.UTF8.GetBytes(json);

        request.Send();

        yield return StartCoroutine(request);

        var response = request.Response;
        try {
            string strData = response.DataAsText;
            // A RegisterResponse is stored in the JsonResponse slot. Callers only read result and
            // errorCode.
            jsonResponse.data = JsonConvert.DeserializeObject<RegisterResponse>(strData, settings);
        } catch (Exception e) {
            jsonResponse.data = new RegisterResponse();
            jsonResponse.data.result = "Failure";
            jsonResponse.data.errorCode = "unknown_error";
        }
    }

    /// <summary>
    /// Produces uppercase hex, two characters per byte. ComputeHash lowercases it afterwards.
    /// </summary>
    private static string ByteArrayToString(byte[] inputArray) {
        StringBuilder output = new StringBuilder("");
        for (int i = 0; i < inputArray.Length; i++) {
            output.Append(inputArray[i].ToString("X2"));
        }
        return output.ToString();
    }

    /// <summary>
    /// Nulls are left out when writing, and unknown JSON fields are ignored when reading, so extra
    /// fields in a server reply do not throw.
    /// </summary>
    private static JsonSerializerSettings JsonSettings() {
        JsonSerializerSettings settings = new JsonSerializerSettings();
        settings.NullValueHandling = NullValueHandling.Ignore;
        settings.MissingMemberHandling = MissingMemberHandling.Ignore;
        settings.DefaultValueHandling = DefaultValueHandling.Include;
        settings.ConstructorHandling = ConstructorHandling.Default;
        return settings;
    }

    /// <summary>
    /// The status starts as a failure, so every early exit still leaves the caller a status to
    /// read. Only the paths that reach the end set done.
    /// </summary>
    public IEnumerator GetCloudSave(AsyncValue<GetCloudSaveResult> result) {
        result.data = new GetCloudSaveResult();
        result.data.status = new JsonResponse();
        result.data.status.result = "Failure";
        result.data.status.errorCode = "unknown_error";

        HTTPRequest request = new HTTPRequest(new Uri(CloudURL), HTTPMethods.Get);
        
        request.SetHeader("Authorization", string.Format(sessionAuthFormat, SessionToken));
        request.SetHeader("User-Agent", userAgent);
        request.Send();

        yield return StartCoroutine(request);

        var response = request.Response;
        if (response == null) {
            yield break;
        }

        try {
            var rawData = response.Data;

            // The hash covers the raw downloaded bytes. UploadSavesToCloud hashes the same packed
            // form, so an unchanged blob gives the same value.
            var hash = ComputeHash(rawData);

            using (MemoryStream ms = new MemoryStream(rawData)) {
                result.data.files = FileFunctions.UnpackFileCollection(ms);
                result.data.files.general.CloudSaveHash = hash;
                result.data.status.result = "OK";
            }
        } catch (FileFunctions.FileCollectionException e) {
            // A save written by a newer game version is reported without trying to read it as an
            // error reply.
            switch (e.errorCode) {
                case FileFunctions.FileCollectionException.ErrorCode.SaveNewerThanGame:
                    result.data.status.errorCode = "save-too-new";
                    yield break;
            }

            // Other unpack failures may mean the server sent a JSON error instead of a blob, so
            // the body is parsed for its status. If that parse also fails, the data is treated as
            // a corrupt save.
            try {
                string strData = response.DataAsText;
                JsonSerializerSettings settings = JsonSettings();
                // Deserializing can return null, so the failure default is kept in that case.
                result.data.status = JsonConvert.DeserializeObject<JsonResponse>(strData, settings) ?? result.data.status;
            } catch (Exception e2) {
                result.data.status.errorCode = "save-is-corrupt";
            }
        } catch (Exception e) {
            // Any other exception leaves errorCode empty, so SyncCloud takes its abort branch.
            result.data.status = new JsonResponse();
            result.data.status.result = "unknown_error";
        }

        AsyncValue<bool> shouldRetry = new AsyncValue<bool>();
        yield return StartCoroutine(CheckSession(result.data.status, shouldRetry));

        // The retry reuses the same result object, and each retry goes through CheckSession again.
        if (shouldRetry.data) {
            yield return StartCoroutine(GetCloudSave(result));
        }

        result.done = true;
    }

    /// <summary>
    /// The result is set to failure first, so an early exit because of the guard or a packing error
    /// reports Failure.
    /// </summary>
    public IEnumerator UploadSavesToCloud(AsyncValue<JsonResponse> result) {
        result.data = new JsonResponse();
        result.data.errorCode = "unknown_error";
        result.data.result = "Failure";

        if (uploadSavesToCloudRunning) {
            yield break;
        }
        uploadSavesToCloudRunning = true;

        // The files are the shared save file followed by every entry in the save-game name map.
        List<string> filenames = GetFilenames();

        HTTPRequest request = new HTTPRequest(new Uri(CloudURL), HTTPMethods.Put);
        using (MemoryStream ms = new MemoryStream()) {

            try {
                FileFunctions.PackFileCollection(ms, filenames);
            } catch (Exception e) {
                uploadSavesToCloudRunning = false;
                yield break;
            }

            request.SetHeader("Authorization", string.Format(sessionAuthFormat, SessionToken));
            request.SetHeader("User-Agent", userAgent);
            request.RawData = ms.ToArray();
        }
        // The hash is taken before sending but stored only after an OK reply, so a failed upload
        // never marks the cloud as matching.
        string hash = ComputeHash(request.RawData);
        request.Send();

        yield return StartCoroutine(request);

        var response = request.Response;
        try {
            string strData = response.DataAsText;
            JsonSerializerSettings settings = JsonSettings();
            // If the body cannot be parsed, done stays false and the failure default remains.
            result.data = JsonConvert.DeserializeObject<JsonResponse>(strData, settings) ?? result.data;
            result.done = true;
        } catch (Exception e) {
        }

        if (result.data.result == "OK") {
            SaveManager.Instance.SharedSave.CloudSaveHash = hash;
            lastCloudUpload = DateTime.UtcNow;
        } else {
            AsyncValue<bool> shouldRetry = new AsyncValue<bool>();
            yield return StartCoroutine(CheckSession(result.data, shouldRetry));

            if (shouldRetry.data) {
                // The flag is cleared here because the recursive call would otherwise see it set
                // and return at once.
                uploadSavesToCloudRunning = false; // will be set in new call anyway
                yield return StartCoroutine(UploadSavesToCloud(result));
            }
        }

        uploadSavesToCloudRunning = false;
    }

    /// <summary>
    /// Asks for a retry only for the session errors checked below, after a fresh login succeeds. In
    /// every other case shouldRetry keeps its default of false.
    /// </summary>
    IEnumerator CheckSession(JsonResponse response, AsyncValue<bool> shouldRetry) {
        if (response == null) {
            yield break;
        }

        if (response.result != "OK") {
            if (response.errorCode == "session-does-not-exist" || response.errorCode == "not-authorized") {
                // session probably expired, try to login again, and the data again

                string email = SaveManager.Instance.SharedSave.ParadoxAccount.Email;
                string password = SaveManager.Instance.SharedSave.ParadoxAccount.PasswordHash;

                // Without stored credentials the player is asked to log in. The popup's completion
                // callback supplies the retry decision.
                if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password)) {
                    AsyncOperation<object> loginOp = new AsyncOperation<object>();
                    var popup = GameLibrary.Instance.paradoxLoginPopupPrefab.Instantiate<ParadoxLoginPopup>(ScreenHelper.Instance.transform, Vector3.zero);
                    popup.completeDel = delegate (bool X) {
                        loginOp.ResultCallback(X);
                    };
                    yield return StartCoroutine(loginOp.Wait);

                    shouldRetry.data = (bool)loginOp.Value.data;
                } else {
                    AsyncValue<LoginResponse> loginResp = new AsyncValue<LoginResponse>();
                    // With stored credentials the login happens silently, using the saved hash.
                    yield return StartCoroutine(Login(email, password, true, loginResp));

                    shouldRetry.data = loginResp.data.result == "OK";
                }
            }
        }
    }

    static List<string> GetFilenames() {
        List<string> filenames = new List<string>();
        filenames.Add(SaveManager.Instance.SharedSave.fileName);
        foreach (var filename in SaveManager.Instance.SharedSave.SaveGameNames.Values) {
            filenames.Add(filename);
        }
        return filenames;
    }

    /// <summary>
    /// Sends the delete request and does not wait for or check the reply.
    /// </summary>
    public void DeleteCloudSave() {
        HTTPRequest request = new HTTPRequest(new Uri(CloudURL), HTTPMethods.Delete);
        
        request.SetHeader("Authorization", string.Format(sessionAuthFormat, SessionToken));
        request.SetHeader("User-Agent", userAgent);
        request.Send();
    }

    private static string SessionToken {
        get {
            return SaveManager.Instance.SharedSave.ParadoxAccount.Token;
        }
    }

    /// <summary>
    /// Returns 64 lowercase hex characters, for example for a password hash or for comparing save
    /// blobs.
    /// </summary>
    private static string ComputeHash(byte[] source) {
        SHA256 sha256Managed = SHA256.Create();
        sha256Managed.Initialize();
        byte[] hashArray = sha256Managed.ComputeHash(source);
        return ByteArrayToString(hashArray).ToLower();
    }

    public IEnumerator UploadEvent(JsonTemplate telemetry, AsyncValue<bool> success) {
        success.data = false;
        success.done = false;

        HTTPRequest request = new HTTPRequest(new Uri(TelemetryURL), HTTPMethods.Post);

        request.SetHeader("User-Agent", userAgent);
        request.SetHeader("Content-Type", "application/json");
        var json = JsonTemplateToString(telemetry);
        request.RawData = Encoding.UTF8.GetBytes(json);

        request.Send();

        yield return StartCoroutine(request);

        // done is set even on a failed request, and success stays true only for HTTP 200.
        success.done = true;

        var response = request.Response;
        if (response != null && response.StatusCode == 200) {
            success.data = true;
        }
    }

    /// <summary>
    /// Telemetry is written and read with default values left out, so a template must survive
    /// losing fields that hold their default.
    /// </summary>
    public static string JsonTemplateToString(JsonTemplate telemetry) {
        JsonSerializerSettings settings = JsonSettings();
        settings.DefaultValueHandling = DefaultValueHandling.Ignore; // reduce file size
        return JsonConvert.SerializeObject(telemetry, Formatting.None, settings);
    }

    public static JsonTemplate StringToJsonTemplate(string str) {
        JsonSerializerSettings settings = JsonSettings();
        settings.DefaultValueHandling = DefaultValueHandling.Ignore; // reduce file size
        return JsonConvert.DeserializeObject<JsonTemplate>(str, settings);
    }
}
