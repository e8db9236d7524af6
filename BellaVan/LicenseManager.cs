/*
 * Wraps a LicenseSpot license for an AutoCAD plug-in, loading it lazily with an embedded RSA
 * public key and caching it on one shared instance. TestValid is the central check: it asks for a
 * serial number when a standalone license is not activated, activates it, then verifies it is
 * genuine, checking out a seat for network licenses. If the license server cannot be reached, a
 * timed offline window is granted, starting at the first failure. Reset drops the cached license
 * so the next License read reloads it, and AutoCAD commands and LISP functions call into these
 * paths.
 */
using System;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using LicenseSpot.Framework;
using System.Linq;


namespace BellaVan
{
	public class LicenseManager
	{
		#region private vars

		ExtendedLicense license;
		/// <summary>
		/// Backing field for Instance, created on first access with no locking.
		/// </summary>
		static LicenseManager manager;

        /// <summary>
        /// Set on the first unreachable-server failure; with the 30-minute limit, a check at 29
        /// minutes passes and one at 31 minutes fails.
        /// </summary>
        static DateTime _offlineStartPeriod;
        static TimeSpan _offlinePeriodLimit=TimeSpan.FromMinutes(30);
		#endregion
        /// <summary>
        /// Static, so once SuperLicense sets it, TestValid returns true for every instance without
        /// contacting the library.
        /// </summary>
        public static bool _superLicense = false;
        /// <summary>
        /// Marks that the offline window has started; nothing here clears it, so later server
        /// failures only test elapsed time.
        /// </summary>
        bool _offline = false;

		public static LicenseManager Instance
		{
			get
			{
				if (manager == null)
				{
					// Create the only instance of this class
					manager = new LicenseManager();
				}

				// Return the instance
				return manager;
			}
		}


		#region Public propertys

		string PublicKey =
			@"<RSAKeyValue><Modulus>oUKdO85MMOac+P7UFkEEXMyMQkQ5IbKWD//imr5nhWQbr7ihYJPyPGuX4NpFaC8aw11vtT0nkxIyrTRDU7/RtdqUJyZRvNyDIV50ZMS9e482a8TJMlZ0xm8kA9JeP9OmUWeJd948j32igA1GGOE3q7IKXLIq/gqBLGjJ16S5tMaWWLesXvuUM5kPiquIcFu8pIluma7rp+FTiGr7TJ/NBTRD8u9z2lvshLG8cYbeXJRW4efLln9RbOSyRFG7qzA1cXQGJRv+IkYS2RMU2Sx706vMQFEnQybS5rneCE5n80e2pkq/cMhJyeAWMBEUp94MjwOBRfUsTcbi3RZyQz4ayw==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

		public ExtendedLicense License
		{
			get
			{
				// Reloads when nothing is cached or the library reports an empty license; nulling
				// the field elsewhere forces this path.
				if (license == null || license.IsEmpty)
				{
					license = ExtendedLicenseManager.GetLicense(PublicKey);
				}

				return license;
			}
		}
		#endregion

		#region Public methods
		public bool Activate(string serialNumber)
		{
			if (License.IsActivated == false)
			{
				License.Activate(serialNumber, true /* activate on server */);
				// Clearing the cache makes the next IsActivated read reload, so the result
				// reflects the stored activation.
				license = null;

				if (License.IsActivated == true)
					return true;
			}

            return false;
		}

		/// <summary>
		/// asks user for activation if license is not activated
		/// then checks license   - returns true if license is genuine
		/// </summary>
        public bool TestValid()
        {
            if (_superLicense) return true;

            bool retVal = false;

            // Check if not activated and not a network license
            if (License.IsActivated == false && License.IsNetwork == false)
            {
                LicenseSpot.Framework.LicenseSpotServer server =
                    new LicenseSpot.Framework.LicenseSpotServer("YOUR_LICENSESPOT_APP_ID");

                LicenseSN dial = new LicenseSN();
                // Any result other than OK ends the check as invalid before activation is tried.
                DialogResult dres = dial.ShowDialog();
                if (dres != DialogResult.OK)
                    return false;

                if (License.IsNetwork == false)
                {
                    License.Activate(dial._SN, true /*activate on server*/);
                }

                // Forces a reload so the genuineness check below sees the newly activated license.
                license = null;
            }

            try
            {
                GenuineResult result = License.IsGenuineEx(GenuineVerificationOption.Default);
                // A standalone license must pass both the signature check and the extended check.
                retVal = License.IsGenuine(true, PublicKey) && result == GenuineResult.Genuine;
                if(License.IsNetwork)
                {
                    License.CheckOut(DateTime.Now , false);
                    // For network licenses, the extended result alone decides validity, overriding
                    // the combined check.
                    retVal = result==GenuineResult.Genuine;
                }
            }
			catch (System.Exception ex)
			{if (ex.Message== "The LicenseSpot server cannot be reach at this time")
                {
					// Only that exact exception message opens the offline window; any other
					// exception leaves retVal false.
					if (!_offline)
                    {
						_offline = true;
                        retVal = true;
                        _offlineStartPeriod = DateTime.Now;
						Autodesk.AutoCAD.ApplicationServices.Core.Application.
                           ShowAlertDialog("ELRILOR license server: No internet connection!\n" +
                           "Session will be limited to "+ _offlinePeriodLimit.TotalMinutes.ToString() + " minutes!");
					}
                    else
                    {
                       retVal = DateTime.Now.Subtract(_offlineStartPeriod)<_offlinePeriodLimit;
                    }
                    
				}
			}

			// The reason and serial are shown whenever the result is false, including after the
			// offline window expires.
			if (retVal == false)
            {
				Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog(this.License.InvalidReason);
				Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog("License S/N: " + this.License.SerialNumber);
			}
			return retVal;
		}

		public void CheckMeOut()
        {
			// Returns the network seat taken by CheckOut in TestValid.
			this.License.CheckIn();
            
		}

		#endregion

		#region Commands

		public bool GetLicenseInfo()
		{
			// Reloads first so the shown details match the current stored license.
			this.Reset();

			Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

			String note = "ELRILOR License information:\n\n";
			note += "S/N:" + this.License.SerialNumber.ToString();
			if (this.License.IsNetwork == false)
			{
				note += "\n\nUser: " + this.License.GetProperty("propUser");
				note += "\nE-mail: " + this.License.GetProperty("UserEmail");
				note += "\nCompany: " + this.License.GetProperty("propCompany");
				note += "\n\n\nLicense created: " + this.License.CreatedDate.ToShortDateString();
				note += "\nValid until: " + this.License.GetTimeLimit().EndDate.ToShortDateString();
			}
			else
			{
				note = note + "\n\nNetwork license";
				// Network details come from the first limit, cast to LimitNetwork.
				note = note + "\n\n\nSlots licensed: " +
					((LimitNetwork)this.License.Limits.First()).Connections.ToString();
				note = note + "\n\n\nNetworkID: " + 
					((LimitNetwork)this.License.Limits[0]).NetworkId.ToString();

			}

			Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog(note);

            return true;
		}

		public void Reset()
		{
			license = null;
		}

		[CommandMethod("ELRILOR_HARDWAREID")]
		public void GetHardwareID()
		{
			// Loads a separate license object by type and instance rather than using the cached
			// one.
			ExtendedLicense lic = ExtendedLicenseManager.GetLicense(typeof(LicenseManager), this, PublicKey);
			Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog(lic.HardwareID);
			Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\n" + lic.HardwareID);
		}

		[CommandMethod("LICENSEUPDATE")]
		public void ReActivate()
		{
			this.Reset();
			// The serial is read back from the reloaded license before activating again.
			License.Deactivate();
			License.Activate(License.SerialNumber, true /* activate on server */);
		}

		[LispFunction("_testLicense")]
		public bool TestLicenseValid(ResultBuffer args)
		{
			// Resetting first makes each LISP call validate a freshly loaded license.
			Reset();
			return TestValid();
		}

		[LispFunction("__ELRILORLicenseON")]
		public int SuperLicense(ResultBuffer args)
		{
			_superLicense = true;
			// Returns -1 regardless of state.
			return -1;
		}

		#endregion

	}

}
