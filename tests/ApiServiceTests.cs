/*
 * Drives account, points and release calls through ApiService and UpdateChecker against the
 * VendorServer that TestServer starts on a free loopback port, checking each call's success path
 * and the server's refusal. Each test makes its own account with TestServer.NewUser, so tests
 * share one server without touching each other's data.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Xunit;

namespace PDF_Overlay.Tests
{
    /// <summary>작업 14-19와 1, 9, 12가 쓰는 ApiService·UpdateChecker 호출, 서버 대역을 상대로</summary>
    public class ApiServiceTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this runs before each one. Reading
        /// TestServer.Url also runs TestServer's static constructor, which starts the server, and
        /// the assignment replaces any other address that Ui.StartForm copied in from the ServerUrl
        /// setting.
        /// </summary>
        public ApiServiceTests()
        {
            ApiService.ServerBaseUrl = TestServer.Url;
        }

        [Fact]
        public async Task Login_ReturnsAccount_WrongPasswordGivesServerMessage()
        {
            string id = TestServer.NewUser();
            var ok = await ApiService.LoginAsync(id, "pw");
            Assert.True(ok.success);
            Assert.Equal(id, ok.response.Id);
            Assert.Equal("user", ok.response.UserType);

            var wrong = await ApiService.LoginAsync(id, "nope");
            Assert.False(wrong.success);
            Assert.Equal("아이디 또는 비밀번호가 올바르지 않습니다.", wrong.message);
        }

        [Fact]
        public async Task Register_TakenIdRefused()
        {
            string id = TestServer.NewUser();
            var again = await ApiService.RegisterAsync(id, "pw2", "", "other@test.kr", "", "", "", "", "");
            Assert.False(again.success);
            Assert.Equal("이미 사용 중인 아이디입니다.", again.message);
        }

        [Fact]
        public async Task PasswordHint_RightAnswerLetsBackIn_WrongAnswerRefused()
        {
            string id = TestServer.NewUser();
            var hint = await ApiService.GetPasswordHintAsync(id + "@test.kr");
            Assert.True(hint.success);
            Assert.Equal("고향", hint.hint);

            Assert.False((await ApiService.VerifyHintAnswerAsync(id + "@test.kr", "부산")).success);
            var verified = await ApiService.VerifyHintAnswerAsync(id + "@test.kr", "서울");
            Assert.True(verified.success);
            // The server's message is "임시 비밀번호는 <password> 입니다. ...", so splitting on spaces puts
            // the eight-character temporary password at index 2.
            string temporary = verified.message.Split(' ')[2];
            Assert.True((await ApiService.LoginAsync(id, temporary)).success);
        }

        [Fact]
        public async Task ChangePassword_Changes_WrongCurrentRefused()
        {
            string id = TestServer.NewUser();
            Assert.False((await ApiService.ChangeMyPasswordAsync(id, "nope", "new-pw")).success);
            Assert.True((await ApiService.ChangeMyPasswordAsync(id, "pw", "new-pw")).success);
            Assert.True((await ApiService.LoginAsync(id, "new-pw")).success);
            Assert.False((await ApiService.LoginAsync(id, "pw")).success);
        }

        [Fact]
        public async Task Logout_Succeeds()
        {
            Assert.True(await ApiService.LogoutAsync(TestServer.NewUser()));
        }

        [Fact]
        public async Task UpdatePoints_AdminSets_NonAdminRefused()
        {
            string id = TestServer.NewUser();
            // Using the user's own id and "pw" as admin credentials is refused, because the server
            // also requires the account's type to be admin.
            Assert.False((await ApiService.UpdatePointsAsync(id, 500, id, "pw")).success);
            Assert.Equal(0, TestServer.Points(id));
            Assert.True((await ApiService.UpdatePointsAsync(id, 500, TestServer.AdminId, TestServer.AdminPassword)).success);
            Assert.Equal(500, TestServer.Points(id));
        }

        [Fact]
        public async Task Points_ReadAndDeducted_AboveThePointsFailsWithMinusOne()
        {
            string id = TestServer.NewUser(10);
            Assert.Equal(10, (await ApiService.GetUserPointsAsync(id)).User.Points);
            // Tuple elements are evaluated left to right, so the 3-point deduction finishes before
            // the points are read back: 10 - 3 = 7.
            Assert.Equal((true, 7), ((await ApiService.DeductPointAsync(id, 3)).success, (await ApiService.GetUserPointsAsync(id)).User.Points));
            // 8 is more than the 7 left, so the server refuses with 400, and the test expects
            // failure with -1 as currentPoints.
            var tooMany = await ApiService.DeductPointAsync(id, 8);
            Assert.Equal((false, -1), (tooMany.success, tooMany.currentPoints));
            Assert.Null(await ApiService.GetUserPointsAsync("nobody"));
        }

        [Fact]
        public async Task LatestVersion_IsTheNewest_NullWhenNone()
        {
            Assert.Null(await UpdateChecker.GetLatestVersionAsync(TestServer.Url, "NoSuchApp"));
            // The versions are published out of order. The server parses zip names as
            // System.Version and sorts them numerically, so 1.10.0 must beat 1.9.0, which a string
            // sort would put first.
            foreach (var version in new[] { "1.9.0", "1.10.0", "1.2.0" })
                TestServer.Publish("HistoryApp", version, new Dictionary<string, string> { ["a.txt"] = version });
            Assert.Equal("1.10.0", await UpdateChecker.GetLatestVersionAsync(TestServer.Url, "HistoryApp"));
        }
    }
}
