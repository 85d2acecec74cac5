/*
 * Wraps the account and point endpoints of one HTTP server in static async methods. Each method
 * sends a small JSON payload, maps the reply onto one of the nested response models, and returns a
 * tuple, model or flag instead of throwing. Every method builds its URL from ServerBaseUrl at call
 * time and sends through the single shared HttpClient. Most calls cancel the send after a fixed
 * number of seconds. Most read an error status body as ServerError and fall back to a fixed Korean
 * message, and any exception becomes a failed result, false or null.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

public static class ApiService
{
    /// <summary>
    /// Read on every call, so assigning a new value redirects all later requests; paths are
    /// appended starting with '/', so a trailing slash here would double it.
    /// </summary>
    public static string ServerBaseUrl = "https://server.example";
    /// <summary>
    /// One client is shared by all calls; per-call time limits come from CancellationTokenSource
    /// tokens, not from the client's Timeout.
    /// </summary>
    private static readonly HttpClient httpClient = new HttpClient();

    // ---- 응답 모델 ----
    public class UserPointsResponse
    {
        [JsonPropertyName("success")] public bool Success { get; set; }
        [JsonPropertyName("user")] public UserDetail User { get; set; }

        public class UserDetail
        {
            [JsonPropertyName("id")] public string Id { get; set; }
            [JsonPropertyName("points")] public int Points { get; set; }
            [JsonPropertyName("name")] public string Name { get; set; }
            [JsonPropertyName("userType")] public string UserType { get; set; }
        }
    }

    public class LoginSuccessResponse
    {
        [JsonPropertyName("message")] public string Message { get; set; }
        [JsonPropertyName("userType")] public string UserType { get; set; }
        [JsonPropertyName("name")] public string Name { get; set; }
        [JsonPropertyName("id")] public string Id { get; set; }
    }

    public class DeductPointResponse
    {
        /// <summary>
        /// The lowercase property names are mapped to the JSON keys by the attributes;
        /// DeductPointAsync reads message and currentPoints from them.
        /// </summary>
        [JsonPropertyName("success")] public bool success { get; set; }
        [JsonPropertyName("message")] public string message { get; set; }
        [JsonPropertyName("deductedAmount")] public int deductedAmount { get; set; }
        [JsonPropertyName("currentPoints")] public int currentPoints { get; set; }
    }

    /// <summary>
    /// Error body shape read by most failure branches; it stays private because callers only
    /// receive its text inside the returned message.
    /// </summary>
    private class ServerError
    {
        [JsonPropertyName("error")] public string ErrorMessage { get; set; }
        [JsonPropertyName("message")] public string Message { get; set; }
    }

    // 비밀번호 찾기 및 변경 응답 모델
    public class HintResponse
    {
        [JsonPropertyName("hint")] public string Hint { get; set; }
        [JsonPropertyName("message")] public string Message { get; set; }
    }

    public class VerifyResponse
    {
        [JsonPropertyName("success")] public bool Success { get; set; }
        [JsonPropertyName("message")] public string Message { get; set; }
    }

    public class ChangePasswordResponse
    {
        [JsonPropertyName("success")] public bool Success { get; set; }
        [JsonPropertyName("message")] public string Message { get; set; }
        [JsonPropertyName("error")] public string ErrorMessage { get; set; }
    }

    // ==============================================================
    // API 연동 메서드
    // ==============================================================

    public static async Task<(bool success, string message, LoginSuccessResponse response)> LoginAsync(string id, string password)
    {
        var url = ServerBaseUrl + "/login";
        var payload = new { id = id, password = password };
        try
        {
            // The five-second token is passed only to the send; the body reads below take no
            // token.
            using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5)))
            {
                var response = await httpClient.PostAsJsonAsync(url, payload, cts.Token);
                if (response.IsSuccessStatusCode)
                {
                    // A body of JSON null leaves result null, and the dereference then throws into
                    // the catch below, which reports it with the connection-failure prefix.
                    var result = await response.Content.ReadFromJsonAsync<LoginSuccessResponse>();
                    return (true, result.Message, result);
                }
                else
                {
                    // A non-JSON error body throws here and is caught below, so it yields the
                    // connection-failure text rather than the default login message.
                    var err = await response.Content.ReadFromJsonAsync<ServerError>();
                    return (false, err?.ErrorMessage ?? "알 수 없는 로그인 오류", null);
                }
            }
        }
        catch (Exception ex)
        {
            return (false, "서버 연결 실패: " + ex.Message, null);
        }
    }

    /// <summary>
    /// Returns null on an error status, timeout or unreadable body, since GetFromJsonAsync throws
    /// for each and both catches swallow it; a reply of JSON null also gives null, so callers
    /// cannot tell these cases apart.
    /// </summary>
    public static async Task<UserPointsResponse> GetUserPointsAsync(string id)
    {
        // The id is placed into the path without escaping.
        var url = $"{ServerBaseUrl}/getUserPoints/{id}";
        try
        {
            using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5)))
            {
                // Case-insensitive matching lets keys such as "Points" or "points" fill the same
                // property.
                var options = new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                return await httpClient.GetFromJsonAsync<UserPointsResponse>(url, options, cts.Token);
            }
        }
        catch (HttpRequestException) { return null; }
        catch (Exception) { return null; }
    }

    /// <summary>
    /// On failure currentPoints is -1, so callers must check success first; for example a 400 reply
    /// with an error field gives (false, that error text, -1).
    /// </summary>
    public static async Task<(bool success, string message, int currentPoints)> DeductPointAsync(string id, int amount = 1)
    {
        var url = ServerBaseUrl + "/deductPoint";
        var payload = new { id = id, amount = amount };
        try
        {
            using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5)))
            {
                var response = await httpClient.PostAsJsonAsync(url, payload, cts.Token);
                if (response.IsSuccessStatusCode)
                {
                    var result = await response.Content.ReadFromJsonAsync<DeductPointResponse>();
                    return (true, result.message, result.currentPoints);
                }
                else
                {
                    var err = await response.Content.ReadFromJsonAsync<ServerError>();
                    return (false, err?.ErrorMessage ?? "차감 오류", -1);
                }
            }
        }
        catch (Exception ex)
        {
            return (false, "서버 연결 실패: " + ex.Message, -1);
        }
    }

    /// <summary>
    /// Uses a longer ten-second limit; on success the reply body is ignored and the returned
    /// message is fixed.
    /// </summary>
    public static async Task<(bool success, string message)> UpdatePointsAsync(string userId, int points, string adminId, string adminPassword)
    {
        var url = ServerBaseUrl + "/updatePoints";
        var payload = new { userId = userId, points = points, adminId = adminId, adminPassword = adminPassword };
        try
        {
            using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10)))
            {
                var response = await httpClient.PostAsJsonAsync(url, payload, cts.Token);
                if (response.IsSuccessStatusCode) 
                {
                    return (true, "포인트 업데이트 성공");
                }
                else
                {
                    string errorMsg = "포인트 업데이트 실패";
                    // The error body is parsed in its own try so a non-JSON reply keeps the
                    // default message instead of reaching the outer catch with the
                    // connection-failure prefix.
                    try
                    {
                        var err = await response.Content.ReadFromJsonAsync<ServerError>();
                        // Prefers the error field, then message, then the default text.
                        errorMsg = err?.ErrorMessage ?? err?.Message ?? errorMsg;
                    }
                    catch { }
                    return (false, errorMsg);
                }
            }
        }
        catch (Exception ex) { return (false, "연결 실패: " + ex.Message); }
    }

    public static async Task<(bool success, string message)> RegisterAsync(string id, string password, string hp, string email, string sangho, string name, string hint, string hintAnswer, string bigo)
    {
        var url = ServerBaseUrl + "/register";
        // Shorthand members keep the parameter names as the JSON keys, for example hintAnswer and
        // bigo.
        var payload = new { id, password, hp, email, sangho, name, hint, hintAnswer, bigo };
        try
        {
            using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5)))
            {
                var response = await httpClient.PostAsJsonAsync(url, payload, cts.Token);
                // The success text is fixed; the body of a 2xx reply is not read.
                if (response.IsSuccessStatusCode) return (true, "회원가입 성공!");
                var err = await response.Content.ReadFromJsonAsync<ServerError>();
                return (false, err?.ErrorMessage ?? "등록 오류");
            }
        }
        catch (Exception ex) { return (false, "연결 실패: " + ex.Message); }
    }

    /// <summary>
    /// The hint is null whenever success is false, and a thrown exception's text is dropped, so
    /// every thrown failure reads the same.
    /// </summary>
    public static async Task<(bool success, string message, string hint)> GetPasswordHintAsync(string email)
    {
        var url = ServerBaseUrl + "/get-password-hint";
        var payload = new { email = email };
        try
        {
            using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5)))
            {
                var response = await httpClient.PostAsJsonAsync(url, payload, cts.Token);
                if (response.IsSuccessStatusCode)
                {
                    var result = await response.Content.ReadFromJsonAsync<HintResponse>();
                    return (true, result.Message, result.Hint);
                }
                var err = await response.Content.ReadFromJsonAsync<ServerError>();
                return (false, err?.ErrorMessage ?? "실패", null);
            }
        }
        catch (Exception) { return (false, "연결 실패", null); }
    }

    public static async Task<(bool success, string message)> VerifyHintAnswerAsync(string email, string hintAnswer)
    {
        var url = ServerBaseUrl + "/verify-hint-answer";
        var payload = new { email = email, hintAnswer = hintAnswer };
        try
        {
            // Allows fifteen seconds, the longest limit in this class.
            using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(15)))
            {
                var response = await httpClient.PostAsJsonAsync(url, payload, cts.Token);
                if (response.IsSuccessStatusCode)
                {
                    var result = await response.Content.ReadFromJsonAsync<VerifyResponse>();
                    return (true, result.Message);
                }
                var err = await response.Content.ReadFromJsonAsync<ServerError>();
                return (false, err?.ErrorMessage ?? "검증 실패");
            }
        }
        catch (Exception) { return (false, "연결 실패"); }
    }

    public static async Task<(bool success, string message)> ChangeMyPasswordAsync(string id, string currentPassword, string newPassword)
    {
        var url = ServerBaseUrl + "/changeMyPassword";
        var payload = new { id = id, currentPassword = currentPassword, newPassword = newPassword };
        try
        {
            using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5)))
            {
                var response = await httpClient.PutAsJsonAsync(url, payload, cts.Token);
                // The body is read as ChangePasswordResponse for every status, since its error
                // field carries the failure text as well.
                var result = await response.Content.ReadFromJsonAsync<ChangePasswordResponse>();
                // Both a 2xx status and success true are required: a 200 whose body has success
                // false is still reported as failure, with error, then message, as the text.
                if (response.IsSuccessStatusCode && result?.Success == true)
                {
                    return (true, result.Message ?? "변경 성공");
                }
                return (false, result?.ErrorMessage ?? result?.Message ?? "변경 실패");
            }
        }
        catch (Exception) { return (false, "연결 오류"); }
    }

    /// <summary>
    /// Passes no token, so only the shared client's own timeout bounds this call; any exception
    /// yields false.
    /// </summary>
    public static async Task<bool> LogoutAsync(string userId)
    {
        try
        {
            var response = await httpClient.PostAsJsonAsync(ServerBaseUrl + "/logout", new { userId = userId });
            return response.IsSuccessStatusCode;
        }
        catch { return false; }
    }
}
