/*
 * Checks an attached dongle through a native DDS library: each instance creates one native object,
 * asks it for the product records of a configured root type, marshals each record into a managed
 * struct and decides whether the configured application is licensed. DongleValid is the core
 * check; IsEnabled, GetJanusFunctionality, both RequestDDSStatusUpdate overloads and the timer
 * handler route through it and fill a ProductInfo with validity, expiry text and an error message,
 * caching the outcome in m_bValid and m_nAidingEnabled. A System.Timers.Timer started during
 * construction repeats the check every 10 seconds after a failure and every 10 minutes after a
 * success, passing each result to SMSRaisedEvent subscribers. IsJanusDongleValid instead queries
 * the native library directly, and Close or the finalizer frees the native object.
 */
using Ixmebex.Security.DDS;
using System;
using System.Runtime.InteropServices;
using System.Timers;

namespace WeltaVio
{
    /// <summary>
    /// One instance owns one native DDS object and one repeating timer; Close frees the native
    /// object deterministically, otherwise the finalizer does it, and both leave DDS at Zero
    /// afterwards.
    /// </summary>
    public class SMS
    {
        #region -CallDongle functions dll imports- 

        /// <summary>
        /// Creates the native object whose handle every other Call* import takes as pObject;
        /// InitialiseD stores it in DDS and treats Zero as failure, in which case no timer is
        /// created.
        /// </summary>
        [DllImport("Library\\x64\\DDS.dll", CharSet = CharSet.Ansi)]
        private static extern System.IntPtr CreateDDSClass();

        /// <summary>
        /// Frees the handle from CreateDDSClass; Close and the finalizer zero DDS right after the
        /// call, so a second release finds Zero and skips it.
        /// </summary>
        [DllImport("Library\\x64\\DDS.dll", CharSet = CharSet.Ansi)]
        static extern void DisposeDDSClass(System.IntPtr pObject);

        /// <summary>
        /// Returns how many dongles are attached; DongleValid lists products only when this is
        /// above zero, and reports the dongle as not connected otherwise.
        /// </summary>
        [DllImport("Library\\x64\\DDS.dll", CharSet = CharSet.Ansi)]
        static extern int CallGetAttachedCount(System.IntPtr pObject, bool bCheckUpdate, bool bForceUpdate);

        [DllImport("Library\\x64\\DDS.dll", CharSet = CharSet.Ansi)]
        static extern System.IntPtr CallGetAttached(System.IntPtr pObject, out int nAttachedCount, bool bCheckUpdate, bool bForceUpdate);

        [DllImport("Library\\x64\\DDS.dll", CharSet = CharSet.Ansi)]
        static extern System.IntPtr CallGetProduct(System.IntPtr pObject, eProductMapType pt, bool bCheckUpdate, bool bForceUpdate);

        [DllImport("Library\\x64\\DDS.dll", CharSet = CharSet.Ansi)]
        static extern System.IntPtr CallGetAllProducts(System.IntPtr pObject, out int productcount, bool bCheckUpdate, bool bForceUpdate);

        [DllImport("Library\\x64\\DDS.dll", CharSet = CharSet.Ansi)]
        static extern System.IntPtr CallGetDongleProducts(System.IntPtr pObject, out int productcount, [MarshalAs(UnmanagedType.LPStr)]string sClientRef, bool bCheckUpdate, bool bForceUpdate);

        /// <summary>
        /// Returns a native array of product pointers for one root type and writes its length to
        /// productcount; DongleValid walks it with IntPtr-sized strides and hands it back to
        /// CallReleaseProducts.
        /// </summary>
        [DllImport("Library\\x64\\DDS.dll", CharSet = CharSet.Ansi)]
        static extern System.IntPtr CallGetProductsByType(System.IntPtr pObject, out int productcount, eProductMapType pt, bool bCheckUpdate, bool bForceUpdate);

        [DllImport("Library\\x64\\DDS.dll", CharSet = CharSet.Ansi)]
        static extern System.IntPtr CallGetAllProductsByType(System.IntPtr pObject, out int productcount, eProductMapType pt, bool bCheckUpdate, bool bForceUpdate);

        [DllImport("Library\\x64\\DDS.dll", CharSet = CharSet.Ansi)]
        static extern System.IntPtr CallGetDongleProductByType(System.IntPtr pObject, out int productcount, eProductMapType pt, [MarshalAs(UnmanagedType.LPStr)]string sClientRef, bool bCheckUpdate, bool bForceUpdate);

        [DllImport("Library\\x64\\DDS.dll", CharSet = CharSet.Ansi)]
        static extern System.IntPtr CallGenerateUpdateCode(System.IntPtr pObject, [MarshalAs(UnmanagedType.LPStr)]string sClientRef);

        [DllImport("Library\\x64\\DDS.dll", CharSet = CharSet.Ansi)]
        static extern bool CallApplyRemoteUpdate(System.IntPtr pObject, [MarshalAs(UnmanagedType.LPStr)]string sClientRef, [MarshalAs(UnmanagedType.LPStr)]string sFileName);

        /// <summary>
        /// Frees an array returned by the product-list calls; DongleValid calls it for the array
        /// from CallGetProductsByType once the loop is finished.
        /// </summary>
        [DllImport("Library\\x64\\DDS.dll", CharSet = CharSet.Ansi)]
        static extern void CallReleaseProducts(System.IntPtr pObject, System.IntPtr products);

        /// <summary>
        /// Frees a single product record allocated by the native library; DongleValid passes the
        /// element pointer held in ptrProduct after the loop.
        /// </summary>
        [DllImport("Library\\x64\\DDS.dll", CharSet = CharSet.Ansi)]
        static extern void CallReleaseProduct(System.IntPtr pObject, System.IntPtr product);

        [DllImport("Library\\x64\\DDS.dll", CharSet = CharSet.Ansi)]
        static extern void CallReleaseStrings(System.IntPtr pObject, System.IntPtr strings);

        [DllImport("Library\\x64\\DDS.dll", CharSet = CharSet.Ansi)]
        static extern void CallReleaseString(System.IntPtr pObject, System.IntPtr str);

        /// <summary>
        /// The three out flags are marshalled as one-byte values (I1), whereas the bool return
        /// values of these imports use the default four-byte Win32 BOOL marshalling; the Check*
        /// methods base activation on bTimeActivated, bActive and bEnabled.
        /// </summary>
        [DllImport("Library\\x64\\DDS.dll", CharSet = CharSet.Ansi)]
        static extern bool CallIsProductTimeActivated(System.IntPtr pObject, System.IntPtr product,
            [MarshalAs(UnmanagedType.I1)] out bool bTimeActivated, [MarshalAs(UnmanagedType.I1)] out bool bActive, [MarshalAs(UnmanagedType.I1)] out bool bEnabled);

        /// <summary>
        /// Tries to start a time-activated product; the Check* methods call it only when the
        /// product is time-activated and not yet enabled, and take its result as both enabled and
        /// active.
        /// </summary>
        [DllImport("Library\\x64\\DDS.dll", CharSet = CharSet.Ansi)]
        static extern bool CallActivateProduct(System.IntPtr pObject, System.IntPtr product);

        /// <summary>
        /// Asked only after a product counts as active or as not time-activated; a true answer sets
        /// the expired flag instead of a valid result.
        /// </summary>
        [DllImport("Library\\x64\\DDS.dll", CharSet = CharSet.Ansi)]
        static extern bool CallHasProductExpired(System.IntPtr pObject, System.IntPtr product);

        /// <summary>
        /// Direct validity query for a root type and an application number, used by
        /// IsJanusDongleValid without listing or marshalling any product records.
        /// </summary>
        [DllImport("Library\\x64\\DDS.dll", CharSet = CharSet.Ansi)]
        static extern bool CallIsProductValid(System.IntPtr pObject, eProductMapType pt, int nAppType);
        #endregion

        /// <summary>
        /// Handle of the native object: Zero until InitialiseD succeeds and again after Close or
        /// finalization; DongleValid and IsJanusDongleValid test it before calling, and the Check*
        /// methods run only inside DongleValid after that test.
        /// </summary>
        private System.IntPtr DDS = System.IntPtr.Zero;
        /// <summary>
        /// Repeating timer that drives DTimerElapsed; it stays null when native object creation
        /// fails and becomes null after Close, while both RequestDDSStatusUpdate overloads read
        /// m_DTimer.Interval directly, so they require InitialiseD to have succeeded.
        /// </summary>
        private System.Timers.Timer m_DTimer = null;
        /// <summary>
        /// Result of the most recent full dongle check, written by IsEnabled, the timer handler and
        /// both RequestDDSStatusUpdate overloads, and reset to false by InitialiseD.
        /// </summary>
        private bool m_bValid = false;
        /// <summary>
        /// Aiding bit mask copied from the last ProductInfo after each full check; within this
        /// class only CheckINSProducts writes a value into ProductInfo.m_nAidingEnabled.
        /// </summary>
        private UInt32 m_nAidingEnabled = 0;
        /// <summary>
        /// Timer interval in milliseconds used after a failed check, giving a retry every 10 s; it
        /// is also the first interval after construction.
        /// </summary>
        private static int D_ABSENT_TIMER_PERIOD = 10000; // 10 seconds
        /// <summary>
        /// Interval in milliseconds used once a check succeeds, so a valid dongle is rechecked
        /// every 10 minutes.
        /// </summary>
        private static int D_PRESENT_TIMER_PERIOD = 600000; // 10 minutes

        /// <summary>
        /// Time units for countdowns stored in tens of minutes: 60 / 10 = 6 per hour, 6 × 24 = 144
        /// per day, 144 × 7 = 1008 per week and 144 × 365 = 52560 per year.
        /// </summary>
        private const int YearOfTensOfMinutes = 52560;
        private const int WeekOfTensOfMinutes = 1008;
        private const int DayOfTensOfMinutes = 144;
        private const int HourOfTensOfMinutes = 6;

        //Define App profile info
        private ApplicationInfo m_ProductOfInterest = new ApplicationInfo();
        /// <summary>
        /// Set to 1 by IsJanusDongleValid when the native query succeeds, or by CheckINSProducts on
        /// its INSPostProcessing path; cleared at the start of IsEnabled, IsJanusDongleValid,
        /// GetJanusFunctionality and every CheckINSProducts call.
        /// </summary>
        private UInt32 m_nJanusDongleValid = 0;
        /// <summary>
        /// Feature bits 1, 2 and 4 set by CheckINSProducts on its INSPostProcessing path and
        /// returned by GetJanusFunctionality; zero whenever that path was not reached.
        /// </summary>
        private UInt32 m_nJanusFunctionality = 0;
        /// <summary>
        /// When true, the next DongleValid call passes force-update to the native list calls once
        /// and clears the flag, so only a single check is forced.
        /// </summary>
        private bool m_bJustActivated = false;

        /// <summary>
        /// Multicast handler list receiving (ProductInfo, valid) after every timer check and, when
        /// asked for, after RequestDDSStatusUpdate(bool); null while nobody is subscribed.
        /// </summary>
        private WeltaVio.SMSRaisedEvent m_pDelegate = null;

        /// <summary>
        /// Runs a full check of the configured root product and application and caches the outcome
        /// in m_bValid; errMsg is copied from the ProductInfo that DongleValid filled, whether the
        /// check passed or not.
        /// </summary>
        public bool IsEnabled(out string errMsg)
        {
            errMsg = string.Empty;
            ProductInfo dProductInfo = new ProductInfo();

            //Reset Janus Specific variables
            m_nJanusDongleValid = 0;
            m_nJanusFunctionality = 0;

            // Clearing the m_nJanus* fields first means they describe only this check;
            // CheckINSProducts sets them again only if the configured root type is eINSApps and
            // the record qualifies.
            m_bValid = DongleValid(ref dProductInfo);
            errMsg = dProductInfo.m_sErrMsg;
            return m_bValid;
        }

        /// <summary>
        /// Temporarily retargets m_ProductOfInterest to eINSApps with application 1, asks
        /// CallIsProductValid directly and restores the previous target; returns 1 when the native
        /// call says valid, and 0 when it says not, when DDS is Zero or when the call throws.
        /// </summary>
        public UInt32 IsJanusDongleValid(out string errMsg)
        {
            errMsg = string.Empty;
            ProductInfo dProductInfo = new ProductInfo();

            // The current target is saved so it can be put back; without that, later timer checks
            // and IsEnabled would test eINSApps application 1 instead of the constructor's
            // product.
            eProductMapType preRootProduct = m_ProductOfInterest.RootProduct;
            int preApplication = m_ProductOfInterest.Application;
            m_ProductOfInterest.RootProduct = eProductMapType.eINSApps;
            m_ProductOfInterest.Application = 1;

            //Reset Janus Specific variables
            m_nJanusDongleValid = 0;

            //Check if Janus is Dongle Valid
            if (DDS != System.IntPtr.Zero)
            {
                try
                {
                    if (CallIsProductValid(DDS, m_ProductOfInterest.RootProduct, m_ProductOfInterest.Application))
                    {
                        m_nJanusDongleValid = 1;
                    }
                }
                catch (Exception e)
                {
                    // The exception text goes back to the caller through errMsg while the return
                    // value stays 0.
                    dProductInfo.m_sErrMsg = string.Format("[DDS]: Exception experienced in call to CallIsProductValid\n\nInfo:  {0}", e.Message);
                    m_nJanusDongleValid = 0;
                }
            }

            errMsg = dProductInfo.m_sErrMsg;
            // Restoring after the try/catch means the exception path puts the original target back
            // as well.
            m_ProductOfInterest.RootProduct = preRootProduct;
            m_ProductOfInterest.Application = preApplication;

            return m_nJanusDongleValid;
        }

        /// <summary>
        /// Like IsJanusDongleValid it swaps in eINSApps with application 1, but runs the full
        /// DongleValid walk so CheckINSProducts can set m_nJanusFunctionality; m_bValid and
        /// m_nAidingEnabled are not touched, and the target is restored before returning.
        /// </summary>
        public UInt32 GetJanusFunctionality(out string errMsg)
        {
            errMsg = string.Empty;
            ProductInfo dProductInfo = new ProductInfo();

            eProductMapType preRootProduct = m_ProductOfInterest.RootProduct;
            int preApplication = m_ProductOfInterest.Application;
            m_ProductOfInterest.RootProduct = eProductMapType.eINSApps;
            m_ProductOfInterest.Application = 1;

            //Reset Janus Specific variables
            m_nJanusDongleValid = 0;
            m_nJanusFunctionality = 0;

            // The boolean result is not used; this method depends only on DongleValid's side
            // effects on m_nJanusFunctionality and m_nJanusDongleValid, e.g. a record with
            // Metrology and Engineering but no DVL that reaches INSPostProcessing gives 2 | 4 = 6.
            DongleValid(ref dProductInfo);

            errMsg = dProductInfo.m_sErrMsg;
            // Restoring the saved target keeps the timer and IsEnabled checking the constructor's
            // product rather than the one used here.
            m_ProductOfInterest.RootProduct = preRootProduct;
            m_ProductOfInterest.Application = preApplication;
            return m_nJanusFunctionality;
        }

        /// <summary>
        /// Keeps the default ApplicationInfo target, then creates the native object and the
        /// 10-second timer through InitialiseD.
        /// </summary>
        public SMS()
        {
            this.DDS = IntPtr.Zero;
            InitialiseD();
        }

        /// <summary>
        /// Stores the root product type and the application number, which DongleValid later casts
        /// to the product-type enum of that root type, before InitialiseD, so the very first timer
        /// check already tests them.
        /// </summary>
        public SMS(eProductMapType eType, int eApplicationInfo)
        {
            this.DDS = IntPtr.Zero;
            m_ProductOfInterest.RootProduct = eType;
            m_ProductOfInterest.Application = eApplicationInfo;
            InitialiseD();
        }

        /// <summary>
        /// Finalizer doing the same steps as Close: unhooks the timer handler and frees the native
        /// object only if Close has not already zeroed DDS.
        /// </summary>
        ~SMS()
        {
            if (m_DTimer != null)
            {
                // A newly built delegate for the same method removes the earlier subscription,
                // because delegate removal compares target and method rather than instance
                // identity.
                m_DTimer.Elapsed -= new ElapsedEventHandler(DTimerElapsed);
                m_DTimer = null;
            }
            if (DDS != IntPtr.Zero)
            {
                DisposeDDSClass(this.DDS);
                DDS = IntPtr.Zero;
            }
        }

        ////dispose and close
        public void Close()
        {
            // Unhooks DTimerElapsed, drops the timer reference and frees the native object;
            // zeroing DDS makes a repeat Close or the later finalizer skip DisposeDDSClass.
            if (m_DTimer != null)
            {
                m_DTimer.Elapsed -= new ElapsedEventHandler(DTimerElapsed);
                m_DTimer = null;
            }
            if (DDS != IntPtr.Zero)
            {
                DisposeDDSClass(this.DDS);
                DDS = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Appends a handler to the multicast m_pDelegate; the same handler added twice is called
        /// twice per notification.
        /// </summary>
        public void SubscribeTo_SMSRaisedEvent(WeltaVio.SMSRaisedEvent del)
        {
            m_pDelegate += del;
        }

        /// <summary>
        /// Removes the last matching occurrence of the handler; removing one that was never added
        /// leaves the list unchanged.
        /// </summary>
        public void UnSubscribeTo_SMSRaiseEvent(WeltaVio.SMSRaisedEvent del)
        {
            m_pDelegate -= del;
        }

        ////call is time based
        private void DTimerElapsed(object sender, ElapsedEventArgs e)
        {
            //to stop the timer
            m_DTimer.Stop();

            //Dongle related stuff
            bool bValid = false;
            // Runs after the timer has been stopped so no further Elapsed events start while this
            // check and its native calls are running; Start at the end resumes with the interval
            // chosen below.
            ProductInfo dProductInfo = new ProductInfo();
            bValid = DongleValid(ref dProductInfo);
            // A failed check that produced no specific message gets the generic activation text,
            // so subscribers receive a non-empty message whenever valid is false.
            if (!bValid && (string.IsNullOrEmpty(dProductInfo.m_sErrMsg))) 
            {
                dProductInfo.m_sErrMsg = "Please contact Ixmebex International Ltd at support@vendor.example for activation of this product";
            }

            // The interval follows the result: 600000 ms after success, 10000 ms after failure;
            // e.g. an unplugged dongle is noticed at the next 10-minute tick, after which checks
            // repeat every 10 s until it passes again.
            if (bValid)
            {
                m_DTimer.Interval = D_PRESENT_TIMER_PERIOD;
            }
            else
            {
                m_DTimer.Interval = D_ABSENT_TIMER_PERIOD;
            }

            //Set variables
            m_bValid = bValid;
            // The cached fields are updated before subscribers are invoked, so both describe the
            // same check.
            m_nAidingEnabled = dProductInfo.m_nAidingEnabled;

            //Call to external event to see who wants it
            if (m_pDelegate != null)
            {
                ////pass results to any potential subscribers
                m_pDelegate(dProductInfo, m_bValid);
            }

            //re start the timer
            m_DTimer.Start();
        }

        public virtual void RequestDDSStatusUpdate(bool bAlwaysNotify)
        {
            // On-demand check run on the caller's thread: updates the cached state, invokes
            // subscribers synchronously only when bAlwaysNotify is true, and after a success moves
            // the timer to the 10-minute period; a failure leaves the current interval as it is.
            ProductInfo dProductInfo = new ProductInfo();
            bool bValid = DongleValid(ref dProductInfo);
            // Same fallback message as the timer handler for a failure that left no text.
            if (!bValid && (string.IsNullOrEmpty(dProductInfo.m_sErrMsg)))
            {
                dProductInfo.m_sErrMsg = "Please contact Ixmebex International Ltd at support@vendor.example for activation of this product";
            }

            //Set variables
            m_bValid = bValid;
            m_nAidingEnabled = dProductInfo.m_nAidingEnabled;

            //####Broadcast MUST come before any operations  on the timer
            ////Call to external event to see who wants it
            if (m_pDelegate != null & bAlwaysNotify)
            {
                m_pDelegate(dProductInfo, m_bValid);
            }

            if (m_bValid)
            {
                // Comparing first avoids reassigning Interval, since assigning it on a running
                // System.Timers.Timer restarts its countdown; a timer already on the 10-minute
                // period keeps its pending tick.
                if (m_DTimer.Interval != D_PRESENT_TIMER_PERIOD)
                {
                    m_DTimer.Interval = D_PRESENT_TIMER_PERIOD;
                }
            }
        }

        public virtual bool RequestDDSStatusUpdate(ref ProductInfo dProductInfo)
        {
            // Same check as the other overload but the result lands in the caller's ProductInfo,
            // subscribers are never notified, and the validity is returned.
            bool result = DongleValid(ref dProductInfo);
            if (!result && (string.IsNullOrEmpty(dProductInfo.m_sErrMsg)))
            {
                dProductInfo.m_sErrMsg = "Please contact Ixmebex International Ltd at support@vendor.example for activation of this product";
            }

            //Set variables
            m_bValid = result;
            m_nAidingEnabled = dProductInfo.m_nAidingEnabled;
            
            // As in the other overload, only a success touches the timer, lengthening it to the
            // 10-minute period when it is not already there.
            if (m_bValid)
            {
                if (m_DTimer.Interval != D_PRESENT_TIMER_PERIOD)
                {
                    m_DTimer.Interval = D_PRESENT_TIMER_PERIOD;
                }
            }

            return result;
        }

        public virtual void StartPeriodicDDSChecking()
        {
            // InitialiseD already enables the timer, and Start on a running timer changes nothing;
            // the null check covers a failed InitialiseD or a prior Close.
            if (m_DTimer != null)
            {
                m_DTimer.Start();
            }
        }

        /////////////////////////////////////////////////////////////////////////
        ////
        ////		function DongleValid()
        ////
        ////		Description:   returns if dongle is valid
        ////
        ////     Parameters:   none
        ////
        ////     Returns:	  TURE - dongle is valid
        ////                   FALSE - dongle is not valid
        /////////////////////////////////////////////////////////////////////////
        private bool DongleValid(ref ProductInfo dProductInfo)
        {
            ////return
            bool result = false;

            ////local variables
            bool bNeedsActivation = false;
            // bClientRefRequired is passed as the check-update argument and bForceDDSRead as the
            // force-update argument of both native calls below.
            bool bClientRefRequired = true;
            bool bForceDDSRead = false;
            bool bDongleTampered = false;
            // The three status flags are overwritten by each Check* call, so after the loop they
            // describe the last record examined; they choose the final error text at the end.
            bool bDongleExpired = false;

            /////check: m_bJustActivated   
            if (m_bJustActivated)
            {
                // Forcing happens only on the first check after m_bJustActivated was set, because
                // the flag is cleared here.
                bForceDDSRead = true;
                m_bJustActivated = false;
            }

            ////try and find valid dongle
            try
            {
                // The outer try turns any exception not caught further in into a "[DDS]: " message
                // and a false result, so it does not reach the timer thread or the caller.
                if (this.DDS != System.IntPtr.Zero)
                {
                    // One managed Product holder is reused for every element; only the member
                    // matching the root type is filled on each pass.
                    Product sProduct = new Product();
                    System.IntPtr ptrAttached = IntPtr.Zero;
                    System.IntPtr ptrProduct = IntPtr.Zero;
                    int nAttachedCount = 0;
                    int nProductCount = 0;

                    ////call dll and get count
                    try
                    {
                        // A throwing count call is handled as zero attached dongles, so the
                        // not-connected message below replaces this one.
                        nAttachedCount = CallGetAttachedCount(this.DDS, bClientRefRequired, bForceDDSRead);
                    }
                    catch (Exception e)
                    {
                        dProductInfo.m_sErrMsg = string.Format("[DDS]: Dongle count exception experienced.\n\nInfo:  {0}", e.Message);
                        ptrAttached = System.IntPtr.Zero;
                        nProductCount = 0;
                        nAttachedCount = 0;
                    }

                    ////check attacheched count greater than 0
                    if (nAttachedCount > 0)
                    {
                        ////call attached again
                        try
                        {
                            // Lists only products of the configured root type; the result is a
                            // native array of nProductCount pointers, one per product record.
                            ptrAttached = CallGetProductsByType(this.DDS, out nProductCount, m_ProductOfInterest.RootProduct, bClientRefRequired, bForceDDSRead);
                        }
                        catch (Exception e)
                        {
                            // A failure here leaves a Zero array and a count of 0, so the
                            // not-found branch below replaces this message.
                            dProductInfo.m_sErrMsg = string.Format("[DDS]: Dongle exception experienced.\n\nInfo:  {0}", e.Message);
                            ptrAttached = System.IntPtr.Zero;
                            nProductCount = 0;
                        }

                        //Check for errors from call to CallGetProductsByType
                        if (ptrAttached != IntPtr.Zero && nProductCount > 0)
                        {
                            // Set by any marshalling or Check* exception; together with result it
                            // ends the loop early, so the scan stops at the first licensed record
                            // or at the first error.
                            bool bMarshallError = false;

                            ////work through the array checking for the reqd slot
                            for (int i = 0; i < nProductCount && result == false && !bMarshallError; i++)
                            {
                                ////dependant on the type start checking
                                switch (m_ProductOfInterest.RootProduct)
                                {
                                    ///////simple product
                                    case eProductMapType.eSimple:
                                        // The switch depends only on RootProduct, which does not
                                        // change inside the loop, so every iteration takes the
                                        // same case.
                                        if (m_ProductOfInterest.RootProduct == eProductMapType.eSimple)
                                        {
                                            ////get the pointer
                                            try
                                            {
                                                // Element i sits at byte offset IntPtr.Size * i in
                                                // the native array; e.g. the third record (i = 2) in
                                                // a 64-bit process is read from offset 16.
                                                ptrProduct = Marshal.ReadIntPtr(ptrAttached, System.IntPtr.Size * i);

                                                ////get the struct
                                                sProduct.SimpleProduct = (Simple)Marshal.PtrToStructure(ptrProduct, typeof(Simple));

                                                ////check the type
                                                if (sProduct.SimpleProduct.eType == eProductMapType.eSimple)
                                                {
                                                    ////check the particular one is on dongle
                                                    try
                                                    {
                                                        // Application is cast to eSimpleProductType; Simple
                                                        // records are checked for one feature flag only,
                                                        // with no activation, expiry check or expiry text.
                                                        result = CheckSimpleProducts((eSimpleProductType)m_ProductOfInterest.Application, sProduct.SimpleProduct);
                                                    }
                                                    catch (Exception e)
                                                    {
                                                        dProductInfo.m_sErrMsg = string.Format("[DDS]: Simple product check exception\n\nInfo:  {0}", e.Message);
                                                        bMarshallError = true;
                                                    }
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                dProductInfo.m_sErrMsg = string.Format("[DDS]: Simple Marshalling Exception\n\nInfo:  {0}", e.Message);
                                                bMarshallError = true;
                                            }
                                        }
                                        break;
                                    /////ranger product
                                    case eProductMapType.eRanger:

                                        if (m_ProductOfInterest.RootProduct == eProductMapType.eRanger)
                                        {
                                            ////get the pointer
                                            try
                                            {
                                                ptrProduct = Marshal.ReadIntPtr(ptrAttached, System.IntPtr.Size * i);

                                                ////get the struct
                                                sProduct.RangerProduct = (Ranger)Marshal.PtrToStructure(ptrProduct, typeof(Ranger));

                                                ////check for not HPT only
                                                if (sProduct.RangerProduct.eType == eProductMapType.eRanger)
                                                {
                                                    // Ranger records count as licensed when bit 0 (value
                                                    // 1) of Status is clear; this root type has no
                                                    // application sub-type, activation or expiry step.
                                                    if ((sProduct.RangerProduct.Status & 1) != 1)
                                                    {
                                                        ////everything ok
                                                        result = true;
                                                    }
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                dProductInfo.m_sErrMsg = string.Format("[DDS]: Ranger Marshalling Exception\n\nInfo:  {0}", e.Message);
                                                bMarshallError = true;
                                            }
                                        }
                                        break;
                                    /////fusion product
                                    case eProductMapType.eFusion:
                                        if (m_ProductOfInterest.RootProduct == eProductMapType.eFusion)
                                        {
                                            ////get the pointer
                                            try
                                            {
                                                // Fusion, DeNovo, 4DNav, eINSApps and SurveyTools
                                                // share one sequence: read the element pointer,
                                                // marshal it, confirm eType, fill the expiry text,
                                                // then run the type's Check* method with the same
                                                // native pointer so it can query activation and
                                                // re-read Status.
                                                ptrProduct = Marshal.ReadIntPtr(ptrAttached, System.IntPtr.Size * i);

                                                ////get the struct
                                                sProduct.FusionProduct = (Fusion)Marshal.PtrToStructure(ptrProduct, typeof(Fusion));

                                                ////check the type
                                                if (sProduct.FusionProduct.eType == eProductMapType.eFusion)
                                                {
                                                    ////check the particular one is on dongle
                                                    try
                                                    {
                                                        ////set the dongle expiry details...will throw exception if check fails
                                                        GetExpiryDetails(sProduct.FusionProduct.ExpiryType, sProduct.FusionProduct.ExpiryCountDown, sProduct.FusionProduct.ExpiryInfo, ref dProductInfo);

                                                        ////check
                                                        result = CheckFusionProducts((eFusionProductType)m_ProductOfInterest.Application, sProduct.FusionProduct, ptrProduct, out bNeedsActivation, out bDongleTampered, out bDongleExpired);

                                                        ////set the dongle status
                                                        dProductInfo.m_bValid = result;
                                                    }
                                                    catch (Exception e)
                                                    {
                                                        // The Check* methods rethrow failures wrapped in a
                                                        // new Exception; catching here records that
                                                        // wrapper's message and stops the loop through
                                                        // bMarshallError.
                                                        dProductInfo.m_sErrMsg = string.Format("[DDS]: Fusion product check exception\n\nInfo:  {0}", e.Message);
                                                        bMarshallError = true;
                                                    }
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                dProductInfo.m_sErrMsg = string.Format("[DDS]: Ranger Marshalling Exception\n\nInfo:  {0}", e.Message);
                                                bMarshallError = true;
                                            }
                                        }
                                        break;
                                    /////denovo product
                                    case eProductMapType.eDeNovo:
                                        if (m_ProductOfInterest.RootProduct == eProductMapType.eDeNovo)
                                        {
                                            ////get the pointer
                                            try
                                            {
                                                // Same pointer arithmetic as the other cases:
                                                // IntPtr.Size bytes per element.
                                                ptrProduct = Marshal.ReadIntPtr(ptrAttached, System.IntPtr.Size * i);

                                                ////get the struct
                                                sProduct.DeNovoProduct = (DeNovo)Marshal.PtrToStructure(ptrProduct, typeof(DeNovo));

                                                ////check the type
                                                if (sProduct.DeNovoProduct.eType == eProductMapType.eDeNovo)
                                                {
                                                    ////check the particular one is on dongle
                                                    try
                                                    {
                                                        ////set the dongle expiry details...will throw exception if check fails
                                                        GetExpiryDetails(sProduct.DeNovoProduct.ExpiryType, sProduct.DeNovoProduct.ExpiryCountDown, sProduct.DeNovoProduct.ExpiryInfo, ref dProductInfo);

                                                        ////check
                                                        result = CheckDeNovoProducts((eDeNovoProductType)m_ProductOfInterest.Application, sProduct.DeNovoProduct, ptrProduct, out bNeedsActivation, out bDongleTampered, out bDongleExpired);

                                                        ////set the dongle status
                                                        dProductInfo.m_bValid = result;
                                                    }
                                                    catch (Exception e)
                                                    {
                                                        dProductInfo.m_sErrMsg = string.Format("[DDS]: DeNovo product check exception\n\nInfo:  {0}", e.Message);
                                                        bMarshallError = true;
                                                    }
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                dProductInfo.m_sErrMsg = string.Format("[DDS]: DeNovo Marshalling Exception\n\nInfo:  {0}", e.Message);
                                                bMarshallError = true;
                                            }
                                        }
                                        break;
                                    ////4DNav
                                    case eProductMapType.e4DNav:
                                        if (m_ProductOfInterest.RootProduct == eProductMapType.e4DNav)
                                        {
                                            ////get the pointer
                                            try
                                            {
                                                ptrProduct = Marshal.ReadIntPtr(ptrAttached, System.IntPtr.Size * i);

                                                ////get the struct
                                                sProduct.FourDNavProduct = (FourDNav)Marshal.PtrToStructure(ptrProduct, typeof(FourDNav));

                                                ////check the type
                                                if (sProduct.FourDNavProduct.eType == eProductMapType.e4DNav)
                                                {
                                                    ////check the particular one is on dongle
                                                    try
                                                    {

                                                        ////set the dongle expiry details...will throw exception if check fails
                                                        GetExpiryDetails(sProduct.FourDNavProduct.ExpiryType, sProduct.FourDNavProduct.ExpiryCountDown, sProduct.FourDNavProduct.ExpiryInfo, ref dProductInfo);

                                                        ////check
                                                        result = Check4DNavProducts((e4DNavProductType)m_ProductOfInterest.Application, sProduct.FourDNavProduct, ptrProduct, out bNeedsActivation, out bDongleTampered, out bDongleExpired);

                                                        ////set the dongle status
                                                        dProductInfo.m_bValid = result;
                                                    }
                                                    catch (Exception e)
                                                    {
                                                        dProductInfo.m_sErrMsg = string.Format("[DDS]: 4DNav product check exception\n\nInfo:  {0}", e.Message);
                                                        bMarshallError = true;
                                                    }
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                dProductInfo.m_sErrMsg = string.Format("[DDS]: 4DNav Marshalling Exception\n\nInfo:  {0}", e.Message);
                                                bMarshallError = true;
                                            }
                                        }
                                        break;
                                    /////INS Apps product
                                    case eProductMapType.eINSApps:
                                        if (m_ProductOfInterest.RootProduct == eProductMapType.eINSApps)
                                        {
                                            ////get the pointer
                                            try
                                            {
                                                // Unlike the other cases this uses
                                                // MarshalReadIntPtr, which returns Zero instead of
                                                // throwing; a Zero element is skipped and the loop
                                                // moves on to the next index.
                                                ptrProduct = MarshalReadIntPtr(ptrAttached, i);

                                                ////get the struct
                                                if (ptrProduct != IntPtr.Zero)
                                                {
                                                    // CheckINSProducts also writes the aiding mask
                                                    // straight into dProductInfo.m_nAidingEnabled
                                                    // through its out parameter, which the callers then
                                                    // copy into m_nAidingEnabled.
                                                    sProduct.INSAppsProduct = (INSApp)Marshal.PtrToStructure(ptrProduct, typeof(INSApp));

                                                    ////check the type
                                                    if (sProduct.INSAppsProduct.eType == eProductMapType.eINSApps)
                                                    {
                                                        ////check the particular one is on dongle
                                                        try
                                                        {
                                                            ////set the dongle expiry details...will throw exception if check fails
                                                            GetExpiryDetails(sProduct.INSAppsProduct.ExpiryType, sProduct.INSAppsProduct.ExpiryCountDown, sProduct.INSAppsProduct.ExpiryInfo, ref dProductInfo);

                                                            ////check
                                                            result = CheckINSProducts((eINSProductType)m_ProductOfInterest.Application, sProduct.INSAppsProduct, ptrProduct, out bNeedsActivation, out bDongleTampered, out bDongleExpired, out dProductInfo.m_nAidingEnabled);

                                                            ////set the dongle status
                                                            dProductInfo.m_bValid = result;
                                                        }
                                                        catch (Exception e)
                                                        {
                                                            // Reached when CheckINSProducts or GetExpiryDetails
                                                            // throws; the loop ends with result still false.
                                                            dProductInfo.m_sErrMsg = string.Format("[DDS]: Janus application check exception\n\nInfo:  {0}", e.Message);
                                                            bMarshallError = true;
                                                        }
                                                    }
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                dProductInfo.m_sErrMsg = string.Format("[DDS]: Janus marshalling exception\n\nInfo:  {0}", e.Message);
                                                bMarshallError = true;
                                            }
                                        }
                                        break;
                                    /////survey tool product
                                    case eProductMapType.eSurveyTools:
                                        if (m_ProductOfInterest.RootProduct == eProductMapType.eSurveyTools)
                                        {
                                            ////get the pointer
                                            try
                                            {
                                                ptrProduct = Marshal.ReadIntPtr(ptrAttached, System.IntPtr.Size * i);

                                                ////get the struct
                                                sProduct.SurveyProduct = (SurveyTool)Marshal.PtrToStructure(ptrProduct, typeof(SurveyTool));

                                                if (bMarshallError == false && sProduct.SurveyProduct.eType == eProductMapType.eSurveyTools)
                                                {
                                                    ////check the particular one is on dongle
                                                    try
                                                    {
                                                        ////set the dongle expiry details...will throw exception if check fails
                                                        GetExpiryDetails(sProduct.SurveyProduct.ExpiryType, sProduct.SurveyProduct.ExpiryCountDown, sProduct.SurveyProduct.ExpiryInfo, ref dProductInfo);

                                                        ////check
                                                        result = CheckSurveyToolsProducts((eSurveyToolType)m_ProductOfInterest.Application, sProduct.SurveyProduct, ptrProduct, out bNeedsActivation, out bDongleTampered, out bDongleExpired);

                                                        ////set the dongle status
                                                        dProductInfo.m_bValid = result;
                                                    }
                                                    catch (Exception e)
                                                    {
                                                        dProductInfo.m_sErrMsg = string.Format("[DDS]: Survey Tool check exception\n\nInfo:  {0}", e.Message);
                                                        bMarshallError = true;
                                                    }
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                dProductInfo.m_sErrMsg = string.Format("[DDS]: SurveyTool Marshalling Exception\n\nInfo:  {0}", e.Message);
                                                bMarshallError = true;
                                            }
                                        }
                                        break;
                                    // Root types without a case leave result false and write no
                                    // message in the loop.
                                    default:
                                        {
                                            break;
                                        }
                                }
                            }
                        }
                        else
                        {
                            // Reached when the list call failed or returned no records of the root
                            // type; eINSApps gets its own wording.
                            if (m_ProductOfInterest.RootProduct == eProductMapType.eINSApps)
                            {
                                dProductInfo.m_sErrMsg = "[DDS]: Ixmebex Janus application not found on attached dongle. Please contact support@vendor.example";
                            }
                            else
                            {
                                dProductInfo.m_sErrMsg = "[DDS]: Ixmebex product not found on attached dongle. Please contact support@vendor.example";
                            }
                        }

                        //Release memory allocation from within the Ixmebex-Update-static Lib
                        if (ptrProduct != IntPtr.Zero)
                        {
                            // Release goes element first, then array, both through the native
                            // library that allocated them; ptrProduct holds the element pointer
                            // read on the last loop pass.
                            CallReleaseProduct(DDS, ptrProduct);
                        }
                        if (ptrAttached != IntPtr.Zero)
                        {
                            CallReleaseProducts(DDS, ptrAttached);
                        }
                    }
                    else
                    {
                        // Zero attached dongles, or a failed count call, ends here.
                        dProductInfo.m_sErrMsg = "[DDS]: Ixmebex dongle not connected. Please contact support@vendor.example";
                    }

                }
                else
                {
                    // DDS is Zero when CreateDDSClass failed or after Close.
                    dProductInfo.m_sErrMsg = "[DDS]: No dongle object instance exists.";
                }
                ////catch
            }
            catch (Exception e)
            {
                dProductInfo.m_sErrMsg = string.Format("[DDS]: {0}", e.Message);
            }

            // The flags are tested in rising priority: expired overrides tampered, which overrides
            // needs-activation, and any of them replaces an earlier exception or not-found text.
            if (bNeedsActivation == true)
            {
                dProductInfo.m_sErrMsg = "[DDS]: Dongle needs Activation, please contact Ixmebex at support@vendor.example";
            }
            if (bDongleTampered == true)
            {
                dProductInfo.m_sErrMsg = "[DDS]: Timestamp found on the dongle is earlier than the PC UTC time, please correct PC time or contact Ixmebex at support@vendor.example";
            }
            if (bDongleExpired == true)
            {
                dProductInfo.m_sErrMsg = "[DDS]: Time expiring product has expired, please contact Ixmebex at support@vendor.example";
            }
            return result;
        }

        /////////////////////////////////////////////////////////////////////////
        ////
        ////		function MarshalReadIntPtr()
        ////
        ////		Description:   reads the pointer at index i of a given pointer array
        ////
        ////     Parameters:   intptr, structure pointer (from eunumeration intptr)
        ////                   int, index to structure pointed at
        ////
        ////     Returns:	  intptr, structure at index i in enumerated intptr
        /////////////////////////////////////////////////////////////////////////
        System.IntPtr MarshalReadIntPtr(System.IntPtr ptr, int i)
        {
            // Builds the element address explicitly, with ToInt64 in a 64-bit process and ToInt32
            // otherwise, then reads one pointer; e.g. base 0x1000 and i = 3 in a 64-bit process
            // reads from 0x1018.
            System.IntPtr readPtr = System.IntPtr.Zero;
            try
            {
                if (System.IntPtr.Size == 8)
                {
                    readPtr = Marshal.ReadIntPtr(new System.IntPtr(ptr.ToInt64() + System.IntPtr.Size * i));
                }
                else
                {
                    readPtr = Marshal.ReadIntPtr(new System.IntPtr(ptr.ToInt32() + System.IntPtr.Size * i));
                }
            }
            catch (Exception)
            {
                // do nothing
            }
            // Read exceptions are swallowed, so callers get Zero back and must treat it as a
            // missing element, as the eINSApps case in DongleValid does.
            return readPtr;
        }

        /////////////////////////////////////////////////////////////////////////
        ////
        ////		function InitialiseD()
        ////
        ////		Description:   initiates the timer and dll object
        ////
        ////     Parameters:   none
        ////
        ////     Returns:	  TRUE - dll object and timer created
        ////                   FALSE - not created
        /////////////////////////////////////////////////////////////////////////
        private bool InitialiseD()
        {
            ////return value
            bool bValue = false;

            ///create call to the double ixmebex dll
            this.DDS = CreateDDSClass();

            ////check
            if (this.DDS != System.IntPtr.Zero)
            {
                ////set the validity and aiding
                m_bValid = false;
                // Cached state starts invalid with no aiding until the first timer check, which
                // runs ten seconds after construction; these resets happen only when the native
                // object was created.
                m_nAidingEnabled = 0;

                ////set the timer accordingly	
                m_DTimer = new System.Timers.Timer(D_ABSENT_TIMER_PERIOD);

                ////check
                if (m_DTimer != null)
                {
                    ////add handler
                    m_DTimer.Elapsed += new ElapsedEventHandler(DTimerElapsed);

                    ////set enabled
                    m_DTimer.Enabled = true;

                    ////all ok
                    bValue = true;
                }
                else
                {
                    ////reset
                    bValue = false;
                }
            }
            // True only when both the native object and the timer exist; the constructors ignore
            // the value, and a Zero handle leaves m_DTimer null so no periodic checks run.
            return bValue;
        }

        /////////////////////////////////////////////////////////////////////////
        ////
        ////		function CheckSimpleProducts()
        ////
        ////		Description:   returns if simple products available
        ////
        ////     Parameters:   eSimpleType - type of required product
        ////                   Simple sProduct - form validation
        ////
        ////     Returns:	  TURE - product is valid
        ////                   FALSE - product is not valid
        /////////////////////////////////////////////////////////////////////////
        private bool CheckSimpleProducts(eSimpleProductType eSimpleType, Simple sSimpleProduct)
        {
            //// return result
            bool result = false;

            ////switch the product request type
            switch (eSimpleType)
            {
                // Each case returns the Simple record's flag for the requested feature, e.g.
                // Tsunami is true only when sSimpleProduct.Tsunami is true; an application number
                // outside the listed members falls to default and yields false.
                case eSimpleProductType.GdtSim:
                    {
                        /////check gdt available
                        if (sSimpleProduct.GdtSim == true)
                        {
                            ////all ok
                            result = true;
                        }
                    }
                    break;
                case eSimpleProductType.RayTrace:
                    {
                        /////check ray trace available
                        if (sSimpleProduct.RayTrace == true)
                        {
                            ////all ok
                            result = true;
                        }
                    }
                    break;
                case eSimpleProductType.Casius:
                    {
                        /////check casius
                        if (sSimpleProduct.Casius == true)
                        {
                            ////all ok
                            result = true;
                        }
                    }
                    break;
                case eSimpleProductType.MonTpdrLogger:
                    {
                        if (sSimpleProduct.MonTpdrLogger == true)
                        {
                            ////all ok
                            result = true;
                        }
                    }
                    break;
                case eSimpleProductType.HptTerminal:
                    {
                        /////check high precision transponder terminal
                        if (sSimpleProduct.HptTerminal == true)
                        {
                            ////all ok
                            result = true;
                        }
                    }
                    break;
                case eSimpleProductType.ArrayPlanningTool:
                    {
                        /////check array planning tool
                        if (sSimpleProduct.ArrayPlanningTool == true)
                        {
                            ////all ok
                            result = true;
                        }
                    }
                    break;
                case eSimpleProductType.DataAnalysisTool:
                    {
                        /////check data analysis tool
                        if (sSimpleProduct.DataAnalysisTool == true)
                        {
                            ////all ok
                            result = true;
                        }
                    }
                    break;
                case eSimpleProductType.Tsunami:
                    {
                        /////check tsunami
                        if (sSimpleProduct.Tsunami == true)
                        {
                            ////all ok
                            result = true;
                        }
                    }
                    break;
                default:
                    {
                        result = false;
                    }
                    break;
            }
            return result;
        }

        /////////////////////////////////////////////////////////////////////////
        ////
        ////		function CheckDeNovoProducts()
        ////
        ////		Description:   checks denovo product valid or not, returns the reqd. values
        ////
        ////     Parameters:   eType           - request type
        ////                   sProduct        - Denovo structure                   
        ////                   sProduct        - Denovo pointer
        ////                   bNeedsActivation- set if not active product
        ////                   bDongleTampered - set if tampered product, i.e. activated and aging disabled
        ////                   bDongleExpired  - set if activated and had expiration type and expiration limit exceeded
        ////
        ////     Returns:	  bool - TRUE Product is OK, FALSE - Product is not OK
        /////////////////////////////////////////////////////////////////////////
        private bool CheckDeNovoProducts(eDeNovoProductType eType, DeNovo sDeNovoProduct, System.IntPtr product, out bool bNeedsActivation, out bool bDongleTampered, out bool bDongleExpired)
        {
            ////local variables
            bool result = false;
            // Outcome: a type mismatch returns false with all three flags false; otherwise exactly
            // one of result, needs-activation, tampered or expired ends up true.
            bool bNeedsActiveProduct = false;
            bool bSecurityTampered = false;
            bool bExpirationLimitExceeded = false;
            // productStatus is re-read from native memory after any activation attempt rather than
            // taken from the sDeNovoProduct copy, so it reflects what the activation changed.
            int productStatus = 0;

            ////try
            try
            {
                ///check the type
                if (sDeNovoProduct.DeNovoType == eType)
                {
                    ////locals
                    bool bActive = false;
                    bool bTimeActivated = false;
                    bool bEnabled = false;

                    ////get the time activated status
                    CallIsProductTimeActivated(this.DDS, product, out bTimeActivated, out bActive, out bEnabled);

                    ///check is it timer activated ie active is false and enabled is false
                    ///then we want to activate product, once activated active is set to true
                    if (bTimeActivated == true && bEnabled == false)
                    {
                        ////activate
                        bEnabled = CallActivateProduct(this.DDS, product);
                        // A successful activation counts as active; e.g. time-activated, not
                        // enabled and activation fails: bActive stays false and the record lands
                        // in the not-active branch below.
                        bActive = bEnabled;
                    }

                    ////re-read the product to check if timer flag tampered
                    productStatus = ((Product)Marshal.PtrToStructure(product, typeof(Product))).DeNovoProduct.Status;

                    ////check
                    if (bTimeActivated == false || (bActive == true)) ////next highest level check
                    {
                        ////check EOL
                        if (CallHasProductExpired(this.DDS, product) == false)
                        {
                            ////check major flag not timer active
                            if ((productStatus & 8) != 8)
                            {
                                result = true;
                            }
                            else
                            {
                                bSecurityTampered = true;
                            }

                        }
                        else
                        {
                            bExpirationLimitExceeded = true;
                        }
                    }
                    else ////its timer based that has no timer based enabled
                    {
                        // For a record that is time-activated but not active, a clear bit 3 means
                        // it only needs activation, a set bit 3 is reported as tampered.
                        if ((productStatus & 8) != 8)
                        {
                            bNeedsActiveProduct = true;
                        }
                        else
                        {
                            bSecurityTampered = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, including a marshalling error on the re-read, is wrapped with the
                // original as InnerException; DongleValid formats the wrapper's own message, not
                // the inner one.
                throw new Exception("Exception occured in DDS Library, please contact Ixmebex at support@vendor.example", e);
            }

            ////outs
            bNeedsActivation = bNeedsActiveProduct;
            // The outs are assigned only when no exception escapes; on the throw path
            // DongleValid's variables keep their earlier values.
            bDongleTampered = bSecurityTampered;
            bDongleExpired = bExpirationLimitExceeded;

            ////return
            return result;
        }

        /////////////////////////////////////////////////////////////////////////
        ////
        ////		function CheckFusionProducts()
        ////
        ////		Description:   checks fusion product valid or not, returns the reqd. values
        ////
        ////     Parameters:   eType           - request type
        ////                   sProduct        - Fusion structure                   
        ////                   sProduct        - Fusion pointer
        ////                   bNeedsActivation- set if not active product
        ////                   bDongleTampered - set if tampered product, i.e. activated and aging disabled
        ////                   bDongleExpired  - set if activated and had expiration type and expiration limit exceeded
        ////
        ////     Returns:	  bool - TRUE Product is OK, FALSE - Product is not OK
        /////////////////////////////////////////////////////////////////////////
        private bool CheckFusionProducts(eFusionProductType eType, Fusion sFusionProduct, System.IntPtr product, out bool bNeedsActivation, out bool bDongleTampered, out bool bDongleExpired)
        {
            ////local variables
            bool result = false;
            // Same decision sequence as CheckDeNovoProducts, matching on FusionType and reading
            // FusionProduct.Status from native memory.
            bool bNeedsActiveProduct = false;
            bool bSecurityTampered = false;
            bool bExpirationLimitExceeded = false;
            int productStatus = 0;

            ////try
            try
            {
                ////check the type
                if (sFusionProduct.FusionType == eType)
                {
                    ////locals
                    bool bActive = false;
                    bool bTimeActivated = false;
                    bool bEnabled = false;

                    ////get the time activated status
                    CallIsProductTimeActivated(this.DDS, product, out bTimeActivated, out bActive, out bEnabled);

                    ///check is it timer activated ie active is false and enabled is false
                    ///then we want to activate product, once activated active is set to true
                    if (bTimeActivated == true && bEnabled == false)
                    {
                        ////activate
                        bEnabled = CallActivateProduct(this.DDS, product);
                        // Activation success is taken as both enabled and active, as in
                        // CheckDeNovoProducts.
                        bActive = bEnabled;
                    }

                    ////re-read the product to check if timer flag tampered
                    productStatus = ((Product)Marshal.PtrToStructure(product, typeof(Product))).FusionProduct.Status;

                    ////check
                    if (bTimeActivated == false || (bActive == true)) ////next highest level check
                    {
                        ////check EOL
                        if (CallHasProductExpired(this.DDS, product) == false)
                        {

                            ////check major flag not timer active
                            if ((productStatus & 8) != 8)
                            {
                                result = true;
                            }
                            else
                            {
                                bSecurityTampered = true;
                            }

                        }
                        else
                        {
                            bExpirationLimitExceeded = true;
                        }
                    }
                    else ////its timer based that has no timer based enabled
                    {
                        // Not active: clear bit 3 means needs activation, set bit 3 means
                        // tampered.
                        if ((productStatus & 8) != 8)
                        {
                            bNeedsActiveProduct = true;
                        }
                        else
                        {
                            bSecurityTampered = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Exception occured in DDS Library, please contact Ixmebex at support@vendor.example", e);
            }

            ////outs
            bNeedsActivation = bNeedsActiveProduct;
            bDongleTampered = bSecurityTampered;
            bDongleExpired = bExpirationLimitExceeded;

            ////return
            return result;
        }

        /////////////////////////////////////////////////////////////////////////
        ////
        ////		function Check4DNavProducts()
        ////
        ////		Description:   checks 4DNav product valid or not, returns the reqd. values
        ////
        ////     Parameters:   eType           - request type
        ////                   sProduct        - 4DNav structure                   
        ////                   sProduct        - 4DNav pointer
        ////                   bNeedsActivation- set if not active product
        ////                   bDongleTampered - set if tampered product, i.e. activated and aging disabled
        ////                   bDongleExpired  - set if activated and had expiration type and expiration limit exceeded
        ////
        ////     Returns:	  bool - TRUE Product is OK, FALSE - Product is not OK
        /////////////////////////////////////////////////////////////////////////
        private bool Check4DNavProducts(e4DNavProductType eType, FourDNav sFourDNavProduct, System.IntPtr product, out bool bNeedsActivation, out bool bDongleTampered, out bool bDongleExpired)
        {
            ////local variables
            bool result = false;
            // Same decision sequence as CheckDeNovoProducts, matching on e4DNavType and reading
            // FourDNavProduct.Status from native memory.
            bool bNeedsActiveProduct = false;
            bool bSecurityTampered = false;
            bool bExpirationLimitExceeded = false;
            int productStatus = 0;

            ////try
            try
            {
                ////check the type
                if (sFourDNavProduct.e4DNavType == eType)
                {
                    ////locals
                    bool bActive = false;
                    bool bTimeActivated = false;
                    bool bEnabled = false;

                    ////get the time activated status
                    CallIsProductTimeActivated(this.DDS, product, out bTimeActivated, out bActive, out bEnabled);

                    ///check is it timer activated ie active is false and enabled is false
                    ///then we want to activate product, once activated active is set to true
                    if (bTimeActivated == true && bEnabled == false)
                    {
                        ////activate
                        bEnabled = CallActivateProduct(this.DDS, product);
                        // Activation success is taken as both enabled and active, as in
                        // CheckDeNovoProducts.
                        bActive = bEnabled;
                    }

                    ////re-read the product to check if timer flag tampered
                    productStatus = ((Product)Marshal.PtrToStructure(product, typeof(Product))).FourDNavProduct.Status;

                    ////check
                    if (bTimeActivated == false || (bActive == true)) ////next highest level check
                    {
                        ////check EOL
                        if (CallHasProductExpired(this.DDS, product) == false)
                        {

                            ////check major flag not timer active
                            if ((productStatus & 8) != 8)
                            {
                                result = true;
                            }
                            else
                            {
                                bSecurityTampered = true;
                            }

                        }
                        else
                        {
                            bExpirationLimitExceeded = true;
                        }
                    }
                    else ////its timer based that has no timer based enabled
                    {
                        // Not active: clear bit 3 means needs activation, set bit 3 means
                        // tampered.
                        if ((productStatus & 8) != 8)
                        {
                            bNeedsActiveProduct = true;
                        }
                        else
                        {
                            bSecurityTampered = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Exception occured in DDS Library, please contact Ixmebex at support@vendor.example", e);
            }

            ////outs
            bNeedsActivation = bNeedsActiveProduct;
            bDongleTampered = bSecurityTampered;
            bDongleExpired = bExpirationLimitExceeded;

            ////return
            return result;
        }

        /////////////////////////////////////////////////////////////////////////
        ////
        ////		function CheckINSProducts()
        ////
        ////		Description:   checks INS product valid or not, returns the reqd. values
        ////
        ////     Parameters:   eType           - request type
        ////                   sProduct        - INS structure                   
        ////                   sProduct        - INS pointer
        ////                   bNeedsActivation- set if not active product
        ////                   bDongleTampered - set if tampered product, i.e. activated and aging disabled
        ////                   bDongleExpired  - set if activated and had expiration type and expiration limit exceeded
        ////                   nAidingEnabled  - bit mapped aiding and app functionality
        ////
        ////     Returns:	  bool - TRUE Product is OK, FALSE - Product is not OK
        /////////////////////////////////////////////////////////////////////////
        private bool CheckINSProducts(eINSProductType eType, INSApp iNSApp, System.IntPtr product, out bool bNeedsActivation, out bool bDongleTampered, out bool bDongleExpired, out UInt32 nAidingEnabled)
        {
            ////local variables
            bool result = false;
            bool bNeedsActiveProduct = false;
            bool bSecurityTampered = false;
            bool bExpirationLimitExceeded = false;
            int productStatus = 0;

            //Reset janusdonglevalid and janusfunctions
            m_nJanusDongleValid = 0;
            // Cleared on every call, before the type test, so a mismatched record, a failed check
            // or an exception leaves the m_nJanus* fields at zero.
            m_nJanusFunctionality = 0;
            // Zeroed up front so every path that returns, including a type mismatch, reports no
            // aiding.
            nAidingEnabled = 0;

            ////try
            try
            {
                ////check the type
                if (iNSApp.INSAppType == eType)
                {
                    ////locals
                    bool bActive = false;
                    bool bTimeActivated = false;
                    bool bEnabled = false;

                    ////get the time activated status
                    CallIsProductTimeActivated(this.DDS, product, out bTimeActivated, out bActive, out bEnabled);

                    ///check is it timer activated ie active is false and enabled is false
                    ///then we want to activate product, once activated active is set to true
                    if (bTimeActivated == true && bEnabled == false)
                    {
                        ////activate
                        bEnabled = CallActivateProduct(this.DDS, product);
                        // Activation success is taken as both enabled and active, as in the other
                        // Check* methods.
                        bActive = bEnabled;
                    }

                    ////re-read the product to check if timer flag tampered
                    productStatus = ((Product)Marshal.PtrToStructure(product, typeof(Product))).INSAppsProduct.Status;

                    ////check
                    if (bTimeActivated == false || (bActive == true)) ////next highest level check
                    {
                        ////check EOL
                        if (CallHasProductExpired(this.DDS, product) == false)
                        {
                            ////check major flag not timer active
                            if ((productStatus & 8) != 8)
                            {
                                ////set the aiding and functions masks
                                if (iNSApp.USBL == true) nAidingEnabled |= 1;
                                // Bits 0 to 7 hold the eight aiding flags, bit 16 Metrology and
                                // bit 31 Engineering; e.g. USBL, GPS and Metrology give 1 + 4 +
                                // 65536 = 65541. The 1u is required because 1 << 31 as an int is
                                // negative and cannot be or'ed into a UInt32 implicitly.
                                if (iNSApp.LBL == true) nAidingEnabled |= 2;
                                if (iNSApp.GPS == true) nAidingEnabled |= 4;
                                if (iNSApp.DVL == true) nAidingEnabled |= 8;
                                if (iNSApp.Pressure == true) nAidingEnabled |= 16;
                                if (iNSApp.ZMD == true) nAidingEnabled |= 32;
                                if (iNSApp.ZUPT == true) nAidingEnabled |= 64;
                                if (iNSApp.ExtPosition == true) nAidingEnabled |= 128;
                                if (iNSApp.Metrology == true) nAidingEnabled |= 1 << 16;
                                if (iNSApp.Engineering == true) nAidingEnabled |= 1u << 31;

                                ////check
                                switch (eType)
                                {
                                    // INSPostProcessing is valid once the record passed the checks
                                    // above; the functionality bits only grade it: 1 needs all
                                    // five of DVL, GPS, LBL, USBL and Pressure, 2 is Metrology, 4
                                    // is Engineering, e.g. Engineering alone gives 4.
                                    case eINSProductType.INSPostProcessing:
                                        {
                                            if (iNSApp.DVL == true && iNSApp.GPS == true && iNSApp.LBL == true && iNSApp.USBL == true && iNSApp.Pressure == true)
                                            {
                                                // Plain assignment works as the first write because
                                                // m_nJanusFunctionality was zeroed at entry.
                                                m_nJanusFunctionality = 1;
                                            }
                                            if (iNSApp.Metrology == true)
                                            {
                                                m_nJanusFunctionality |= 2;
                                            }
                                            if (iNSApp.Engineering == true)
                                            {
                                                m_nJanusFunctionality |= 4;
                                            }
                                            m_nJanusDongleValid = 1;
                                            result = true;
                                        }
                                        break;
                                    // SPRINT is valid when any mask bit is set, including
                                    // Metrology or Engineering on their own.
                                    case eINSProductType.SPRINT:
                                        {
                                            result = (nAidingEnabled != 0);
                                        }
                                        break;
                                    // Other INS types fail here, while the aiding mask already
                                    // filled above still goes out through nAidingEnabled.
                                    default:
                                        {
                                            result = false;
                                        }
                                        break;
                                }
                            }
                            else
                            {
                                bSecurityTampered = true;
                            }

                        }
                        else
                        {
                            bExpirationLimitExceeded = true;
                        }
                    }
                    else ////its timer based that has no timer based enabled
                    {
                        // Not active: clear bit 3 means needs activation, set bit 3 means
                        // tampered.
                        if ((productStatus & 8) != 8)
                        {
                            bNeedsActiveProduct = true;
                        }
                        else
                        {
                            bSecurityTampered = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Exception occurred in DDS Library, please contact Ixmebex at support@vendor.example", e);
            }

            ////outs
            bNeedsActivation = bNeedsActiveProduct;
            bDongleTampered = bSecurityTampered;
            bDongleExpired = bExpirationLimitExceeded;

            ////return
            return result;
        }

        /////////////////////////////////////////////////////////////////////////
        ////
        ////		function CheckSurveyToolsProducts()
        ////
        ////		Description:   checks SurveyTools product valid or not, returns the reqd. values
        ////
        ////     Parameters:   eType           - request type
        ////                   surveyTool      - SurveyTools structure                   
        ////                   sProduct        - SurveyTools pointer
        ////                   bNeedsActivation- set if not active product
        ////                   bDongleTampered - set if tampered product, i.e. activated and aging disabled
        ////                   bDongleExpired  - set if activated and had expiration type and expiration limit exceeded
        ////
        ////     Returns:	  bool - TRUE Product is OK, FALSE - Product is not OK
        /////////////////////////////////////////////////////////////////////////
        private bool CheckSurveyToolsProducts(eSurveyToolType eType, SurveyTool surveyTool, System.IntPtr product, out bool bNeedsActivation, out bool bDongleTampered, out bool bDongleExpired)
        {
            ////local variables
            bool result = false;
            // Same decision sequence as CheckDeNovoProducts, matching on SurveyToolType and
            // reading SurveyProduct.Status from native memory.
            bool bNeedsActiveProduct = false;
            bool bSecurityTampered = false;
            bool bExpirationLimitExceeded = false;
            int productStatus = 0;

            ////try
            try
            {
                ////check the type
                if (surveyTool.SurveyToolType == eType)
                {
                    ////locals
                    bool bActive = false;
                    bool bTimeActivated = false;
                    bool bEnabled = false;

                    ////get the time activated status
                    CallIsProductTimeActivated(this.DDS, product, out bTimeActivated, out bActive, out bEnabled);

                    ///check is it timer activated ie active is false and enabled is false
                    ///then we want to activate product, once activated active is set to true
                    if (bTimeActivated == true && bEnabled == false)
                    {
                        ////activate
                        bEnabled = CallActivateProduct(this.DDS, product);
                        // Activation success is taken as both enabled and active, as in the other
                        // Check* methods.
                        bActive = bEnabled;
                    }

                    ////re-read the product to check if timer flag tampered
                    productStatus = ((Product)Marshal.PtrToStructure(product, typeof(Product))).SurveyProduct.Status;

                    ////check
                    if (bTimeActivated == false || (bActive == true)) ////next highest level check
                    {
                        ////check EOL
                        if (CallHasProductExpired(this.DDS, product) == false)
                        {

                            ////check major flag not timer active
                            if ((productStatus & 8) != 8)
                            {
                                result = true;
                            }
                            else
                            {
                                bSecurityTampered = true;
                            }

                        }
                        else
                        {
                            bExpirationLimitExceeded = true;
                        }
                    }
                    else ////its timer based that has no timer based enabled
                    {
                        // Not active: clear bit 3 means needs activation, set bit 3 means
                        // tampered.
                        if ((productStatus & 8) != 8)
                        {
                            bNeedsActiveProduct = true;
                        }
                        else
                        {
                            bSecurityTampered = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Exception occured in DDS Library, please contact Ixmebex at support@vendor.example", e);
            }

            ////outs
            bNeedsActivation = bNeedsActiveProduct;
            bDongleTampered = bSecurityTampered;
            bDongleExpired = bExpirationLimitExceeded;

            ////return
            return result;
        }

        /////////////////////////////////////////////////////////////////////////
        ////
        ////		function GetExpiryDetails()
        ////
        ////		Description:   asks for the expirt details and returns associated strings
        ////
        ////     Parameters:   eExpTyp          - expiry type
        ////                   ExpiryCountDown  - countdown value
        ////                   ExpiryInfo       - information status
        ////                   ProductInfo      - GUI information
        ////
        ////     Returns:	  none
        /////////////////////////////////////////////////////////////////////////
        void GetExpiryDetails(eExpiryType eExpTyp, UInt32 ExpiryCountDown, int ExpiryInfo, ref ProductInfo pInfo)
        {
            // Fills the three expiry strings of ProductInfo from the record's expiry type; types
            // not listed, and countdown records whose ExpiryInfo is 0, leave those strings
            // untouched.
            if (eExpTyp == eExpiryType.eNoExpiry)
            {
                pInfo.m_sExpires = "Time unlimited";
                pInfo.m_sExpiresInfo = "n/a";
                pInfo.m_sExpiresType = "Never Expires";
            }
            else if (eExpTyp == eExpiryType.eCountdownExpires && ExpiryInfo != 0)
            {
                ///extract the ignition count and countdown values
                ushort usCountDown = (ushort)(ExpiryCountDown & 0xFFFF);
                // ExpiryCountDown packs two 16-bit halves: the high half is read as the ignition
                // count, the low half as the countdown; e.g. 0x00030090 gives ignition 3 and
                // countdown 144.
                ushort usIgnitionCount = (ushort)((ExpiryCountDown & (0xFFFF0000)) >> 16);

                ///get the strings
                pInfo.m_sExpiresType = "Countdown";
                // A high half of 0xFFFF with a non-zero countdown is shown as uninitialised and a
                // high half of 0 as expired; otherwise both halves are converted as tens of
                // minutes, e.g. 3 and 144 give "30 mins." and "1 days ".
                if (usIgnitionCount == 0xFFFF && usCountDown != 0)
                {
                    pInfo.m_sExpires = "Uninitialised key";
                    pInfo.m_sExpiresInfo = DetermineWhenDongleExpires(usCountDown);
                }
                else if (usIgnitionCount == 0 && usCountDown != 0)
                {
                    pInfo.m_sExpires = "Expired key";
                    pInfo.m_sExpiresInfo = DetermineWhenDongleExpires(usCountDown);
                }
                else
                {
                    pInfo.m_sExpires = DetermineWhenDongleExpires(usIgnitionCount);
                    pInfo.m_sExpiresInfo = DetermineWhenDongleExpires(usCountDown);
                }
            }
            else if (eExpTyp == eExpiryType.eDateFromActivationExpires)
            {
                ///extract the tick down and ignition count values
                ushort usCountDown = (ushort)(ExpiryCountDown & 0xFFFF);
                // Same split for the date-from-activation type; the uninitialised branch shows the
                // low half as a day count, the other two pass the high half as days after the base
                // date.
                ushort usIgnitionCount = (ushort)((ExpiryCountDown & (0xFFFF0000)) >> 16);

                ///get the string
                pInfo.m_sExpiresType = "Date From Activation";
                if (usIgnitionCount == 0xFFFF && usCountDown != 0)
                {
                    pInfo.m_sExpires = "Uninitialised";
                    // e.g. a low half of 90 with a high half of 0xFFFF reads "90 days from
                    // activation".
                    pInfo.m_sExpiresInfo = string.Format("{0} days from activation", usCountDown);
                }
                else if (usIgnitionCount == 0 && usCountDown != 0)
                {
                    pInfo.m_sExpires = "Expired key";
                    pInfo.m_sExpiresInfo = DetermineFixedDateWhenDongleExpires(usIgnitionCount);
                }
                else
                {
                    pInfo.m_sExpires = "Activated key";
                    pInfo.m_sExpiresInfo = DetermineFixedDateWhenDongleExpires(usIgnitionCount);
                }
            }
            else if (eExpTyp == eExpiryType.eFixedDateExpires)
            {
                ///extract the fixed expiry dat value
                ushort usCountDown = (ushort)(ExpiryCountDown & 0xFFFF);
                // Fixed-date types use only the low 16 bits, as days after the base date; e.g. 100
                // becomes 10 April 2000, 23:59:59 UTC.
                pInfo.m_sExpiresType = "Fixed Date";
                pInfo.m_sExpires = "";
                pInfo.m_sExpiresInfo = DetermineFixedDateWhenDongleExpires(usCountDown);
            }
            else if (eExpTyp == eExpiryType.e10yrsFixedDateExpires)
            {
                ///extract the fixed expiry dat value
                ushort usCountDown = (ushort)(ExpiryCountDown & 0xFFFF);
                pInfo.m_sExpiresType = "10yrs Fixed Date";
                pInfo.m_sExpires = "";
                pInfo.m_sExpiresInfo = DetermineFixedDateWhenDongleExpires(usCountDown);
            }
        }

        /////////////////////////////////////////////////////////////////////////
        ////
        ////		function DetermineWhenDongleExpires()
        ////
        ////		Description:   converts a countdown into a time string
        ////
        ////     Parameters:   ExpiryCountDown  - countdown value in tens of minutes
        ////
        ////     Returns:	  string - days, hours and minutes, or "unknown"
        /////////////////////////////////////////////////////////////////////////
        private string DetermineWhenDongleExpires(ushort ExpiryCountDown)
        {
            ////variables
            string strTimeUntilExpiration = "unknown";

            /////Count numbers need multiplying by:: year = 52560 / week = 1008 / day = 144 / HOUR = 6 
            int days = ExpiryCountDown / DayOfTensOfMinutes;
            // Integer division takes whole days, then whole hours, and the leftover tens of
            // minutes become minutes; e.g. 1000 gives 6 days (864), 22 hours (132) and 4 × 10 = 40
            // minutes, "6 days 22 hrs 40 mins.".
            int hours = (ExpiryCountDown - (days * DayOfTensOfMinutes)) / HourOfTensOfMinutes;
            int mins = ((ExpiryCountDown - (days * DayOfTensOfMinutes) - (hours * HourOfTensOfMinutes)) * 10);

            ///update the strings
            if (days > 0 || hours > 0 || mins > 0)
            {
                // An input of zero keeps "unknown"; parts equal to zero are left out, so 144
                // yields "1 days " with a trailing space, and the largest ushort, 65535, yields
                // "455 days 2 hrs 30 mins.".
                strTimeUntilExpiration = "";
                if (days > 0)
                {
                    strTimeUntilExpiration += string.Format("{0} days ", days);
                }
                if (hours > 0 || mins > 0)
                {
                    if (hours > 0)
                    {
                        strTimeUntilExpiration += string.Format("{0} hrs ", hours);
                    }
                    if (mins > 0)
                    {
                        strTimeUntilExpiration += string.Format("{0} mins.", mins);
                    }
                }

            }
            return strTimeUntilExpiration;
        }

        /////////////////////////////////////////////////////////////////////////
        ////
        ////		function DetermineFixedDateWhenDongleExpires()
        ////
        ////		Description:   returns date strings
        ////
        ////     Parameters:   DaysFromMillenium - days in binary from millenium
        ////
        ////     Returns:	  decimal date string
        /////////////////////////////////////////////////////////////////////////
        private string DetermineFixedDateWhenDongleExpires(ushort DaysFromMillenium)
        {
            // Adds the day count to 1 January 2000 at 23:59:59 UTC, so the result is the last
            // second of that day; e.g. 31 gives 1 February 2000, and the ushort limit of 65535
            // days stays well within the DateTime range.
            System.DateTime oDateSince = new System.DateTime(2000, 1, 01, 23, 59, 59, System.DateTimeKind.Utc);
            System.TimeSpan dd = new System.TimeSpan(DaysFromMillenium, 00, 00, 00);

            System.DateTime finalDate = oDateSince + dd;
            // DateTime.ToString uses the current culture's format, so the text differs by machine
            // locale; the " (UTC)" suffix marks that the value is UTC.
            return finalDate.ToString() + " (UTC)";
        }
    }
}
