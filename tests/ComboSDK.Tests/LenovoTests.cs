using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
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

        public LenovoTests() => UseModules(m => m.Insert(0, "lenovo_pc"));

        public void Dispose() => UseModules(m => m.Remove("lenovo_pc"));

        /// <summary>Changes the bundled module list and sets the SDK up again with fresh sign-in and store managers.</summary>
        static void UseModules(Action<List<string>> change)
        {
            Sdk.Start();
            change(Sdk.Modules);
            var managers = new[] { "_Combo.IdPManager", "_Combo.StoreManager" }.Select(n => typeof(_Combo.Combo).Assembly.GetType(n)).ToArray();
            foreach (var type in managers)
            {
                _Core.EventSystem.UnRegister(typeof(_Core.Singleton<>).MakeGenericType(type).GetProperty("Instance").GetValue(null));
            }
            Sdk.Restart(managers);
            Assert.True(Sdk.Setup(Sdk.PublishableKey).IsSuccess());
        }

        static Result<LoginResult> Login() => Sdk.Call<Result<LoginResult>>(cb => Api.Login(cb));

        static Result<PurchaseResult> Purchase(string orderToken) =>
            Sdk.Call<Result<PurchaseResult>>(cb => Api.Purchase(new PurchaseOptions { orderToken = orderToken }, cb));

        [Fact]
        public void LenovoSignInFinishesWithServerComboId()
        {
            var login = Login();
            Assert.True(login.IsSuccess, login.Error?.DetailMessage);
            Assert.StartsWith("combo-", login.Data.loginInfo.comboId);
            Assert.Equal(login.Data.loginInfo.comboId, Api.GetLoginInfo().comboId);
        }

        [Fact]
        public void LenovoSignInWithEmptyKeyFailsWithArgumentError()
        {
            var fetched = (Dictionary<string, string>)typeof(_Combo.GlobalParameters)
                .GetField("fetched", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_Combo.GlobalParameters.Instance);
            var key = fetched["lenovo_pc_key"];
            fetched["lenovo_pc_key"] = "";
            try
            {
                var login = Login();
                Assert.Equal("LOGIN_ERROR", login.Error.ErrorType);
                Assert.Contains("InvalidArgumentsError", login.Error.DetailMessage);
            }
            finally
            {
                fetched["lenovo_pc_key"] = key;
            }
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
            Assert.Equal("SERVER_ERROR", Purchase("order-token-unknown").Error.ErrorType);
        }
    }
}
