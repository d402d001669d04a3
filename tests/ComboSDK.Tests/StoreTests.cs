/*
 * Checks the store's payment jobs and its QR code tool. Each test instance starts the SDK and
 * registers itself with the event system, so its bound handlers copy the paid result and QR code
 * commands into fields. The tests then poll those fields through Player.RunUntil, since the
 * results only arrive asynchronously as events.
 */
using System;
using _Core;
using UnityEngine;
using Valtetix.ComboSDK.Windows.Store;
using Valtetix.ComboSDK.Windows.Store.Networking.Model.QueryPayment;
using Valtetix.ComboSDK.Windows.Store.Tools;
using Valtetix.ComboSDK.Windows.Store.View;
using Xunit;

namespace ComboSDK.Tests
{
    /// <summary>The own store's payment jobs against the server stand-in; the pay window itself is a prefab.</summary>
    public sealed class StoreTests : IDisposable
    {
        /// <summary>
        /// Null until the matching event arrives; xUnit makes a new instance per test, so each test
        /// starts with both fields empty.
        /// </summary>
        QueryPaymentResultSCommand paid;
        QRCodeCommand qrCode;

        public StoreTests()
        {
            Sdk.Start();
            // Without registration the BindEvent handlers below would never receive commands.
            EventSystem.Register(this);
        }

        /// <summary>
        /// Unregisters so this instance's handlers stop capturing events once the test ends.
        /// </summary>
        public void Dispose() => EventSystem.UnRegister(this);

        [EventSystem.BindEvent]
        void OnPaid(QueryPaymentResultSCommand command) => paid = command;

        [EventSystem.BindEvent]
        void OnQRCode(QRCodeCommand command) => qrCode = command;

        [Fact]
        public void SandboxPaymentRaisesThePaidResult()
        {
            ValtetixStoreManager.Instance.RequestPayment("order-token-2", "valtetix_sandbox");
            Assert.True(Player.RunUntil(() => paid != null));
            Assert.Equal(PaymentStatus.PAID, paid.status);
        }

        [Fact]
        public void WeixinRequestRaisesTheServersQRCode()
        {
            ValtetixStoreManager.Instance.RequestPayment("order-token-1", "weixin_native");
            Assert.True(Player.RunUntil(() => qrCode != null));
            Assert.Equal(PaymentMethods.WEIXIN_NATIVE, qrCode.paymentMethod);
            Assert.StartsWith("weixin://wxpay/bizpayurl?pr=", qrCode.url);
            // The expiry must lie 800 to 900 seconds ahead, e.g. an expiry of now plus 900 read 10
            // seconds later gives 890.
            Assert.InRange(qrCode.timeExpire - DateTimeOffset.UtcNow.ToUnixTimeSeconds(), 800, 900);
        }

        [Fact]
        public void QRCodeToolEncodesAUrlIntoASquareTexture()
        {
            var tool = new QRCodeTool();
            tool.EncodeQRCode("https://qr.alipay.example/abc", new Vector2Int(300, 300));
            Assert.True(Player.RunUntil(() => tool.GetQRimage() != null));
            var image = (Texture2D)tool.GetQRimage();
            Assert.Equal((300, 300), (image.width, image.height));
            // Top left: white quiet zone, then the black edge of the finder pattern.
            Assert.Equal(Color.white, image.GetPixel(0, 299));
            Assert.Equal(Color.black, image.GetPixel(40, 259));
        }
    }
}
