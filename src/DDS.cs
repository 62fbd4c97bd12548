using System;
using System.Runtime.InteropServices;

namespace Ixmebex.Security.DDS
{
    /////////////////////////////////////////////////////////////////////////
    ////
    ////		Managed declarations of the native DDS library, with only the
    ////		members that SMS uses. Enums travel to native calls as ints.
    ////
    /////////////////////////////////////////////////////////////////////////

    ////root product families on a dongle
    public enum eProductMapType
    {
        eSimple,
        eRanger,
        eFusion,
        eDeNovo,
        e4DNav,
        eINSApps,
        eSurveyTools
    }

    ////applications of the simple family, one flag each in Simple
    public enum eSimpleProductType
    {
        GdtSim,
        RayTrace,
        Casius,
        MonTpdrLogger,
        HptTerminal,
        ArrayPlanningTool,
        DataAnalysisTool,
        Tsunami
    }

    ////INS applications; application 1 is the Janus entitlement
    public enum eINSProductType
    {
        INSPostProcessing = 1,
        SPRINT
    }

    ////application numbers of these families are only passed through
    public enum eFusionProductType
    {
    }

    public enum eDeNovoProductType
    {
    }

    public enum e4DNavProductType
    {
    }

    public enum eSurveyToolType
    {
    }

    ////how a time limited product expires
    public enum eExpiryType
    {
        eNoExpiry,
        eCountdownExpires,
        eDateFromActivationExpires,
        eFixedDateExpires,
        e10yrsFixedDateExpires
    }

    ////the product and application that a check asks for
    public struct ApplicationInfo
    {
        public eProductMapType RootProduct;
        public int Application;
    }

    ////result of a check as shown to the user
    public struct ProductInfo
    {
        public bool m_bValid;
        public string m_sErrMsg;
        public string m_sExpires;
        public string m_sExpiresInfo;
        public string m_sExpiresType;
        public UInt32 m_nAidingEnabled;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct Simple
    {
        public eProductMapType eType;
        public bool GdtSim;
        public bool RayTrace;
        public bool Casius;
        public bool MonTpdrLogger;
        public bool HptTerminal;
        public bool ArrayPlanningTool;
        public bool DataAnalysisTool;
        public bool Tsunami;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct Ranger
    {
        public eProductMapType eType;
        public int Status;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct Fusion
    {
        public eProductMapType eType;
        public eFusionProductType FusionType;
        public int Status;
        public eExpiryType ExpiryType;
        public UInt32 ExpiryCountDown;
        public int ExpiryInfo;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DeNovo
    {
        public eProductMapType eType;
        public eDeNovoProductType DeNovoType;
        public int Status;
        public eExpiryType ExpiryType;
        public UInt32 ExpiryCountDown;
        public int ExpiryInfo;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct FourDNav
    {
        public eProductMapType eType;
        public e4DNavProductType e4DNavType;
        public int Status;
        public eExpiryType ExpiryType;
        public UInt32 ExpiryCountDown;
        public int ExpiryInfo;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SurveyTool
    {
        public eProductMapType eType;
        public eSurveyToolType SurveyToolType;
        public int Status;
        public eExpiryType ExpiryType;
        public UInt32 ExpiryCountDown;
        public int ExpiryInfo;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct INSApp
    {
        public eProductMapType eType;
        public eINSProductType INSAppType;
        public bool USBL;
        public bool LBL;
        public bool GPS;
        public bool DVL;
        public bool Pressure;
        public bool ZMD;
        public bool ZUPT;
        public bool ExtPosition;
        public bool Metrology;
        public bool Engineering;
        public int Status;
        public eExpiryType ExpiryType;
        public UInt32 ExpiryCountDown;
        public int ExpiryInfo;
    }

    ////one product as the native library holds it: every family starts at the same address
    [StructLayout(LayoutKind.Explicit)]
    public struct Product
    {
        [FieldOffset(0)] public Simple SimpleProduct;
        [FieldOffset(0)] public Ranger RangerProduct;
        [FieldOffset(0)] public Fusion FusionProduct;
        [FieldOffset(0)] public DeNovo DeNovoProduct;
        [FieldOffset(0)] public FourDNav FourDNavProduct;
        [FieldOffset(0)] public INSApp INSAppsProduct;
        [FieldOffset(0)] public SurveyTool SurveyProduct;
    }
}
