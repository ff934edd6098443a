using System;
using System.Runtime.InteropServices;
using System.Security;

using AlleLio.GalraRo;

namespace ZenviRen.GalraRo.NET.BIOS
{
/// <summary>BIOS Administrator password policy</summary>
[ComVisible(false)]
public class CBIOSAdminPasswordPolicy
{
    #region class variables
    /// <summary>
    /// Compared against the char count of the password, so a surrogate pair counts as two toward
    /// this minimum.
    /// </summary>
    private uint m_uiMinimumPasswordLength = 8; 
    private enPolicyThreeState m_eSymbolRequired = enPolicyThreeState.DataInvalid;
    private enPolicyThreeState m_eNumberRequired = enPolicyThreeState.DataInvalid;
    private enPolicyThreeState m_eUpperCaseRequired = enPolicyThreeState.DataInvalid;
    private enPolicyThreeState m_eLowerCaseRequired = enPolicyThreeState.DataInvalid;
    private enPolicyThreeState m_eSpacesAllowed = enPolicyThreeState.DataInvalid;
    private string m_sErrorMessage;
    private char [] m_caSymbolList = new char []
                    { '!', '"', '#', '$', '%','&','\'','(',')','*','+',',','-','.','/',
                            ':', ';', '<', '=', '>', '?', '@', '[','\\',']', '^', '_', '`','{','|','}','~'};
    #endregion

    #region class properties

    /// <summary>
    /// Minimum password length
    /// </summary>
    public uint MinimumPasswordLength
    {
        get { return m_uiMinimumPasswordLength; }
        set { m_uiMinimumPasswordLength = value; }
    }

    /// <summary>
    /// Symbols required flag. If a symbol should be included in the password or not.
    /// </summary>
    public enPolicyThreeState SymbolRequired
    {
        get { return m_eSymbolRequired; }
        set {
            // DataInvalid is silently ignored, so once set to Yes or No this flag cannot be reset
            // to DataInvalid; the same rule holds for every policy flag below.
            if ( enPolicyThreeState.DataInvalid != value )
            {
                m_eSymbolRequired = value;
            }
        }
    }
    

    /// <summary>
    /// Number required flag: Determine if a number needs to be included in the password.
    /// </summary>
    public enPolicyThreeState NumberRequired
    {
        get { return m_eNumberRequired; }
        set
        {
            if (enPolicyThreeState.DataInvalid != value)
            {
                m_eNumberRequired = value;
            }
        }
    }
    

	/// <summary>
    /// UpperCase required flag: Detemine if cap letter is required in the password.
    /// </summary>
    public enPolicyThreeState UpperCaseRequired
    {
        get { return m_eUpperCaseRequired; }
        set
        {
            if (enPolicyThreeState.DataInvalid != value)
            {
                m_eUpperCaseRequired = value;
            }
        }
    }

    /// <summary>
    /// LowerCase required flag: Detemine if lower letters are required in the password.
    /// </summary>
    public enPolicyThreeState LowerCaseRequired {
        get { return m_eLowerCaseRequired; }
        set {
            if (enPolicyThreeState.DataInvalid != value)
            {
                m_eLowerCaseRequired = value;
            }
        }
    }

    /// <summary>
    /// Spaces Allowed Flag: Determine if spaces are allowed when defining the password
    /// </summary>    
    public enPolicyThreeState SpacesAllowed
    {
        get { return m_eSpacesAllowed; }
        set
        {
            if (enPolicyThreeState.DataInvalid != value )
            {
                m_eSpacesAllowed = value;
            }
        }

    }
    

    /// <summary>
    /// Returns the error message generated when wrongly defining the password
    /// </summary>
    public string ErrorMessage
    {
        get { return m_sErrorMessage; }
    }
    #endregion

    #region class methods

    /// <summary>Used to convert a byte into a 3-state policy object.</summary>
    public static enPolicyThreeState ByteToPolicyThreeState(byte bySrc)
    {
        // Casting a byte to an enum does not throw for undefined values, so any byte passes
        // through unchanged and the catch branch cannot turn it into DataInvalid.
        enPolicyThreeState eRetValue = enPolicyThreeState.DataInvalid;

        try
        {
            eRetValue = (enPolicyThreeState)bySrc;
        }
        catch
        {
            eRetValue = enPolicyThreeState.DataInvalid;
        }

        return eRetValue;
    }
    
    #endregion

    #region password policy

    /// <summary>check current password define against the list policy defined.</summary>
    /// <param name="ssPasswordIn">Verfication password</param>
    /// <returns>Security flag (0 if everything fine), else return type of security violation</returns>
    public int CheckPasswordPolicy(SecureString ssPasswordIn)
    {
        // The decoded password lives in this managed array for the rest of the call.
        char[] aPassword = CPTConvert.SecureStringToUnicodeCharArray ( ssPasswordIn );
        // Stays 0 until the first failing rule; each later check runs only while it is still 0, so
        // only one violation code is reported.
        int iRetValue = 0;
        // Shared by every rule check, so each block resets it to false before the next rule reads
        // it.
        bool bFoundIt = false;

        //  Check Keyboard entry length
        if (aPassword.Length < m_uiMinimumPasswordLength)
        {
            m_sErrorMessage = "Password does not meet minimum length requirement";
            iRetValue = 36;
        }
	 
        // Check Symbol Requirement
        if ((m_eSymbolRequired == enPolicyThreeState.Yes) && (iRetValue == 0))
        {
            foreach (char cTemp in aPassword)
            {
                // char.IsSymbol covers only math, currency and modifier symbols, so most ASCII
                // punctuation is caught by the explicit list below instead.
                if ( char.IsSymbol(cTemp) )
                {
                    bFoundIt = true;
                    break;
                }
                else
                {
                    int iSymbolCount;
                    for (iSymbolCount = 0; iSymbolCount < m_caSymbolList.Length; iSymbolCount++)
                    {
                        if (m_caSymbolList[iSymbolCount].CompareTo(cTemp) == 0)
                        {
                            bFoundIt = true;
                            break;
                        }
                    }
                    // Leaves the outer foreach as soon as the inner list search matched.
                    if (bFoundIt) break;
                }
            }
            if (!bFoundIt)
            {
                iRetValue = 37;
                m_sErrorMessage = "Password must contain at least one symbol";
            }
            // Reset so the number check does not start out already satisfied.
            bFoundIt = false;
        }//End of symbol requirement

        // Check Number Requirement
        if ((m_eNumberRequired == enPolicyThreeState.Yes) && (iRetValue == 0))
        {
            foreach (char cTemp in aPassword)
            {
                if (char.IsDigit (cTemp) )
                {
                    bFoundIt = true;
                    break;
                }
            }
            if (!bFoundIt)
            {
                iRetValue = 38;
                m_sErrorMessage = "Password must contain at least one number";
            }
            bFoundIt = false;
        }// End of Number Requirement

        // Check UpperCase
        if ((m_eUpperCaseRequired == enPolicyThreeState.Yes) && (iRetValue == 0))
        {
            foreach (char cTemp in aPassword)
            {
                if (char.IsUpper (cTemp))
                {
                    bFoundIt = true;
                    break;
                }
            }
 
            if (!bFoundIt)
            {
                iRetValue = 39;
                m_sErrorMessage = "Password must contain at least one upper case character";
            }
            bFoundIt = false;
        }

        // Check Lower Case
        if ((m_eLowerCaseRequired == enPolicyThreeState.Yes) && (iRetValue == 0))
        {
            foreach (char cTemp in aPassword)
            {
                if ( char.IsLower (cTemp) )
                {
                    bFoundIt = true;
                    break;
                }
            }

            if (!bFoundIt)
            {
                iRetValue = 40;
                m_sErrorMessage = "Password must contain at least one lower case character";
            }
            bFoundIt = false;
        }// End of Lower Case

        // Check Space 
        if ((m_eSpacesAllowed != enPolicyThreeState.Yes) && (iRetValue == 0))
        {
            foreach (char cTemp in aPassword)
            {
                if (cTemp == ' ')
                {
                    bFoundIt = true;
                    break;
                }
            }
            if (bFoundIt)
            {
                iRetValue = 41;
                m_sErrorMessage = "Password can not contain any spaces";
            }
        }

        // Overwrite the decoded characters before dropping the local reference.
        Array.Clear(aPassword, 0, aPassword.Length);
        aPassword = null;

        // 0 means every active rule passed. Otherwise 36 is length, 37 symbol, 38 number, 39 upper
        // case, 40 lower case and 41 spaces, and ErrorMessage holds the matching text.
        return iRetValue;
    }

    //
    // Constructor for the CBIOSAdminPasswordPolicy class.
    //
    public CBIOSAdminPasswordPolicy()
    {
    }

    //
    // Copy the contents of an AdminPasswordPolicy class.
    //
    public CBIOSAdminPasswordPolicy(CBIOSAdminPasswordPolicy copy)
    {
        // m_sErrorMessage is not copied, so the copy starts with a null ErrorMessage until it runs
        // its own check.
        m_eLowerCaseRequired = copy.m_eLowerCaseRequired;
        m_eNumberRequired = copy.m_eNumberRequired;
        m_eSpacesAllowed = copy.m_eSpacesAllowed;
        m_eSymbolRequired = copy.m_eSymbolRequired;
        m_eUpperCaseRequired = copy.m_eUpperCaseRequired;
        m_uiMinimumPasswordLength = copy.m_uiMinimumPasswordLength;
    }

	#endregion
}

} //namespace ZenviRen.GalraRo.NET.BIOS
