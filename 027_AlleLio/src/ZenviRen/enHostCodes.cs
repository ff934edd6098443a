using System.Runtime.InteropServices;

namespace ZenviRen
{
    /// <summary>
    /// HRESULT-style codes of the host services.
    /// </summary>
    [ComVisible(false)]
    public enum HpqMSRCode : int
    {
        S_OK = 0,
        E_SUCCESS = 0,
        E_UNEXPECTED = unchecked((int)0x8000FFFF),
        E_INVALIDARG = unchecked((int)0x80070057)
    }

    /// <summary>
    /// Host service results beside the HRESULTs, including the edition of the installed copy.
    /// </summary>
    [ComVisible(false)]
    public enum Hpq_Err_Code : int
    {
        Unhandled_Exception = unchecked((int)0x80FE0001),
        COM_Get_Set_Unavailable,
        XML_Validation_Failure,
        Shipping_Copy,
        Evaluation_Copy,
        Internal_Copy,
        Authorized_Copy,
        Bios_Security_Keys_Out_Of_Sync
    }

    [ComVisible(false)]
    public enum enHSError : int
    {
        eNoError = 0,
        eGenFailure,
        eErrorInDetermineHostCapabilities
    }

    [ComVisible(false)]
    public enum enDataType : uint
    {
        Unknown = 0
    }

    [ComVisible(false)]
    public enum enActionType : uint
    {
        Unknown = 0
    }

    /// <summary>
    /// Result of a policy data Get/Set; ResultSuccessful equals E_SUCCESS.
    /// </summary>
    [ComVisible(false)]
    public enum PolicyDataResult : int
    {
        ResultSuccessful = 0,
        ResultDataUnchanged,
        ResultGeneralError,
        ResultArugmentError,
        ResultOtherError
    }

    [ComVisible(false)]
    public enum enCHPMReturnCodes : int
    {
        CHPM_INVALID_RESULT = -1
    }
}

namespace ZenviRen.PTPolicyManager
{
    /// <summary>
    /// Transport result of a call to the policy manager service.
    /// </summary>
    [ComVisible(false)]
    public enum enHPQPTIFERetf : int
    {
        enAllOK = 0,
        enERROR_POLICY_FAILURE
    }
}

namespace AlleLio.GalraRo
{
    [ComVisible(false)]
    public enum enPtCopy
    {
        ShippingCopy,
        EvaluationCopy,
        InternalCopy
    }
}

namespace AlleLio.GalraRo.WmiClassesStrongTyped
{
    [ComVisible(false)]
    public enum EWmiClassValue
    {
        Win32_ComputerSystem
    }
}
