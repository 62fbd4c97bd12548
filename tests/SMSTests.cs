/*
 * Exercises SMS with no dongle attached. Each test builds an SMS for a family and application,
 * calls one public operation, checks the returned value and error text, then closes it. The event
 * tests count or capture handler calls to show when subscribers are notified. The last test shows
 * that after Close, calls report the missing dongle object instead of the missing dongle.
 */
using Ixmebex.Security.DDS;
using System.Threading;
using WeltaVio;
using Xunit;

namespace Security.Tests
{
    ////each public operation of SMS, run against the stand-in DDS library that finds no dongle
    public class SMSTests
    {
        /// <summary>
        /// Expected error text for a check that finds no dongle, shared by most tests.
        /// </summary>
        private const string NotConnected = "[DDS]: Ixmebex dongle not connected. Please contact support@vendor.example";

        [Fact]
        public void IsEnabledRefusesWithoutDongle()
        {
            SMS sms = new SMS(eProductMapType.eINSApps, 1);
            string sErrMsg;
            Assert.False(sms.IsEnabled(out sErrMsg));
            Assert.Equal(NotConnected, sErrMsg);
            sms.Close();
        }

        [Fact]
        public void IsJanusDongleValidAnswersNativeRefusal()
        {
            SMS sms = new SMS(eProductMapType.eSimple, 0);
            string sErrMsg;
            // Unlike GetJanusFunctionality, this returns 0 with a null message rather than the
            // not-connected text.
            Assert.Equal(0u, sms.IsJanusDongleValid(out sErrMsg));
            Assert.Null(sErrMsg);
            sms.Close();
        }

        [Fact]
        public void GetJanusFunctionalityIsEmptyWithoutDongle()
        {
            SMS sms = new SMS(eProductMapType.eSimple, 0);
            string sErrMsg;
            Assert.Equal(0u, sms.GetJanusFunctionality(out sErrMsg));
            Assert.Equal(NotConnected, sErrMsg);
            sms.Close();
        }

        [Fact]
        public void RequestDDSStatusUpdateFillsProductInfo()
        {
            SMS sms = new SMS(eProductMapType.eINSApps, 1);
            ProductInfo dProductInfo = new ProductInfo();
            // The ref overload returns validity and writes the error text into the passed struct.
            Assert.False(sms.RequestDDSStatusUpdate(ref dProductInfo));
            Assert.Equal(NotConnected, dProductInfo.m_sErrMsg);
            sms.Close();
        }

        [Fact]
        public void RequestDDSStatusUpdateNotifiesSubscribersOnlyWhenAsked()
        {
            SMS sms = new SMS(eProductMapType.eINSApps, 1);
            int nCalls = 0;
            ProductInfo dReceived = new ProductInfo();
            // This starts true, so asserting false afterwards proves the handler actually ran.
            bool bReceived = true;
            SMSRaisedEvent del = delegate (ProductInfo dProductInfo, bool bValid)
            {
                nCalls++;
                dReceived = dProductInfo;
                bReceived = bValid;
            };
            sms.SubscribeTo_SMSRaisedEvent(del);

            // Passing true raises the event once, delivering the invalid result to the subscriber.
            sms.RequestDDSStatusUpdate(true);
            Assert.Equal(1, nCalls);
            Assert.False(bReceived);
            Assert.Equal(NotConnected, dReceived.m_sErrMsg);

            // Passing false checks the dongle without notifying, so the count stays at 1.
            sms.RequestDDSStatusUpdate(false);
            Assert.Equal(1, nCalls);

            // Unsubscribing with the same delegate instance stops further calls.
            sms.UnSubscribeTo_SMSRaiseEvent(del);
            sms.RequestDDSStatusUpdate(true);
            Assert.Equal(1, nCalls);
            sms.Close();
        }

        [Fact]
        public void PeriodicCheckNotifiesSubscribers()
        {
            SMS sms = new SMS(eProductMapType.eINSApps, 1);
            ManualResetEvent oNotified = new ManualResetEvent(false);
            ProductInfo dReceived = new ProductInfo();
            bool bReceived = true;
            sms.SubscribeTo_SMSRaisedEvent(delegate (ProductInfo dProductInfo, bool bValid)
            {
                dReceived = dProductInfo;
                bReceived = bValid;
                oNotified.Set();
            });
            sms.StartPeriodicDDSChecking();

            // The 15000 ms wait exceeds the delay before the first periodic check; if it times
            // out, WaitOne returns false and the test fails.
            Assert.True(oNotified.WaitOne(15000));
            Assert.False(bReceived);
            Assert.Equal(NotConnected, dReceived.m_sErrMsg);
            sms.Close();
        }

        [Fact]
        public void CloseReleasesTheDongleObject()
        {
            SMS sms = new SMS(eProductMapType.eINSApps, 1);
            sms.Close();
            string sErrMsg;
            Assert.False(sms.IsEnabled(out sErrMsg));
            // After Close the message differs from NotConnected, which shows the native object was
            // released.
            Assert.Equal("[DDS]: No dongle object instance exists.", sErrMsg);
        }
    }
}
