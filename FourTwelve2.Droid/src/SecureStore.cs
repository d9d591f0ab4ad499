/*
 * Persists a purchase receipt and per-feature usage markers in Xamarin.Essentials SecureStorage,
 * offering synchronous methods over its async API. The receipt lives under one key.
 * BackupPurchases moves it to a backup key, RestorePurchases moves it back, and DiscardBackup
 * drops the backup; clearing a key means writing an empty string. A feature marker's key is the
 * prefix plus the feature id, and it counts as set only when the stored value equals the marker
 * constant.
 */
using Java.Nio.Charset;
using Java.Security;

namespace FourTwelve2.Droid
{
    public class SecureStore
    {
        private const string RECEIPTID = "fourtwelvereceipt";
        private const string BACKUPRECEIPTID = "fourtwelvereceipt_backup";
        private const string APPPREFIX = "_fourtwelve_F_";
        private const string ROTATESTUFF = "38245";

        internal void SavePurchases( string receipt )
        {
            // The write is not awaited, so it may still be running when this returns and its
            // errors go unobserved. The literal key matches RECEIPTID.
            _ = Xamarin.Essentials.SecureStorage.SetAsync( "fourtwelvereceipt", receipt );
        }

        internal string LoadPurchases()
        {
            var tsk = Xamarin.Essentials.SecureStorage.GetAsync( "fourtwelvereceipt" );
            // Blocks until the read completes; a key that was never written gives null.
            string result = tsk.GetAwaiter().GetResult();
            return result;
        }

        internal bool GetIsFeatureUsed( string featureId )
        {
            try
            {
                var tsk = Xamarin.Essentials.SecureStorage.GetAsync( APPPREFIX + featureId );
                string val = tsk.GetAwaiter().GetResult();

                // A missing or different value gives false, and so does a read error caught below.
                return ( val == ROTATESTUFF );
            }
            catch { }

            return false;
        }

        internal void SetFeatureIsUsed( string featureId )
        {
            try
            {
                _ = Xamarin.Essentials.SecureStorage.SetAsync( APPPREFIX + featureId, ROTATESTUFF );
            }
            catch { }
        }

        internal bool BackupPurchases()
        {
            try
            {
                // Move receipt to backup
                string rcpt = LoadPurchases();

                // An empty or missing receipt leaves both keys unchanged; the method still returns
                // true, and returns false only on an exception.
                if( !string.IsNullOrEmpty( rcpt ) )
                {
                    // The backup is written before the main key is cleared, so a failure between
                    // the two leaves the receipt in both keys rather than in neither.
                    Xamarin.Essentials.SecureStorage.SetAsync( BACKUPRECEIPTID, rcpt ).GetAwaiter().GetResult();
                    Xamarin.Essentials.SecureStorage.SetAsync( RECEIPTID, string.Empty ).GetAwaiter().GetResult();
                }
                return true;
            }
            catch { }

            return false;
        }

        internal bool DiscardBackup()
        {
            // Throw away the backup
            _ = Xamarin.Essentials.SecureStorage.SetAsync( BACKUPRECEIPTID, string.Empty );

            return true;
        }

        internal bool RestorePurchases()
        {
            try
            {
                // Restore the main receipt from the backup
                var tsk = Xamarin.Essentials.SecureStorage.GetAsync( BACKUPRECEIPTID );
                string backupreceipt = tsk.GetAwaiter().GetResult();

                if( !string.IsNullOrEmpty( backupreceipt ) )
                {
                    // Same order as the backup: the main key is written first and the backup
                    // cleared afterwards.
                    Xamarin.Essentials.SecureStorage.SetAsync( RECEIPTID, backupreceipt ).GetAwaiter().GetResult();
                    Xamarin.Essentials.SecureStorage.SetAsync( BACKUPRECEIPTID, string.Empty ).GetAwaiter().GetResult();
                }
                return true;
            }
            catch { }

            return false;
        }
    }
}
