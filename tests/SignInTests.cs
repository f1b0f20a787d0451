/*
 * Checks sign-in and competition selection against the test event server, which each test's
 * constructor starts if it isn't running. ValidateUser returns an empty string on success and the
 * server's message otherwise, so any non-empty result counts as refused.
 */
using DorsaLor.Model;
using DorsaLor.ViewModel;
using System.Linq;
using Xunit;

namespace DorsaLor.Tests
{
    public class SignInTests
    {
        public SignInTests()
        {
            TestServer.Start();
        }

        [Fact]
        public void Server_accepts_a_known_account_and_gives_its_message_for_a_wrong_one()
        {
            Assert.Equal("", JsonToObject.ValidateUser("operator", "run2026"));
            Assert.Equal("Wrong password", JsonToObject.ValidateUser("operator", "run2025"));
        }

        [Fact]
        public void Sign_in_is_refused_when_no_server_answers()
        {
            // The server stays down until the next test's constructor starts it again.
            TestServer.Stop();
            Assert.NotEqual("", JsonToObject.ValidateUser("operator", "run2026"));
        }

        [Fact]
        public void Choosing_a_competition_loads_its_checkpoints_and_makes_it_current()
        {
            VM_Setting setting = VM_Setting.GetInstance();
            setting.CmptListSearchMethod();
            Assert.Equal(new[] { "M2026", "T2026" }, setting.CmptList.Select(c => c.CmptId));

            // Setting SelectedCMPT alone is expected to make T2026 current in Globe; getCpList
            // must be called separately to fill CpList.
            setting.SelectedCMPT = setting.CmptList[1];
            setting.getCpList(setting.SelectedCMPT.CmptId);
            Assert.Equal(new[] { "Start", "Summit" }, setting.CpList.Select(c => c.CpName));
            Assert.Equal("T2026", Globe.CompitionID);
        }
    }
}
