using System;
using System.Runtime.InteropServices;
using Combo;
using Xunit;
using Api = Combo.ComboSDK;

namespace ComboSDK.Tests
{
    /// <summary>Lenovo sign-in and pay with "lenovo_pc" as the first module, through the LGGameSDK stand-in.</summary>
    public sealed class LenovoTests : IDisposable
    {
        [DllImport("LGGameSDK")]
        static extern void LGSDKTestSetPayCompleted(int completed);

        public LenovoTests() => Sdk.UseModules(m => m.Insert(0, "lenovo_pc"));

        public void Dispose() => Sdk.UseModules(m => m.Remove("lenovo_pc"));

        static Result<PurchaseResult> Purchase(string orderToken) =>
            Sdk.Call<Result<PurchaseResult>>(cb => Api.Purchase(new PurchaseOptions { orderToken = orderToken }, cb));

        [Fact]
        public void LenovoSignInFinishesWithServerComboId()
        {
            var login = Sdk.Login();
            Assert.True(login.IsSuccess, login.Error?.DetailMessage);
            Assert.StartsWith("combo-", login.Data.loginInfo.comboId);
            Assert.Equal(login.Data.loginInfo.comboId, Api.GetLoginInfo().comboId);
        }

        [Fact]
        public void LenovoSignInWithEmptyKeyFailsWithArgumentError()
        {
            // An empty lenovo_pc_key raises InvalidArgumentsError inside the Lenovo sign-in, which
            // surfaces as LOGIN_ERROR.
            Sdk.WithParameter("lenovo_pc_key", "", () =>
            {
                var login = Sdk.Login();
                Assert.Equal("LOGIN_ERROR", login.Error.ErrorType);
                Assert.Contains("InvalidArgumentsError", login.Error.DetailMessage);
            });
        }

        [Fact]
        public void LenovoPurchaseEndsWithOrderIdOnlyOncePaid()
        {
            Assert.Equal("STORE_ERROR", Purchase("order-token-1").Error.ErrorType);
            LGSDKTestSetPayCompleted(1);
            try
            {
                var paid = Purchase("order-token-1");
                Assert.True(paid.IsSuccess, paid.Error?.DetailMessage);
                Assert.Equal("order-0001", paid.Data.orderId);
            }
            finally
            {
                LGSDKTestSetPayCompleted(0);
            }
        }

        [Fact]
        public void LenovoPurchaseOfUnknownOrderIsRefusedByServer()
        {
            // An unknown order token is refused by the server before any pay step.
            Assert.Equal("SERVER_ERROR", Purchase("order-token-unknown").Error.ErrorType);
        }
    }
}
