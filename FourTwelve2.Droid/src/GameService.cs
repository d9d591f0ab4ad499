/*
 * Uploads a game statistic record to a statistics endpoint and applies the server's reply to the
 * user settings. SendStatisticAsync gathers the user id, the selected language and a feature code,
 * then flattens the GameStatistic into a JsonGameStatistic and serializes it with Json.NET. It
 * posts the result signed with AWS Signature Version 4 for the execute-api service. On a success
 * status it reads an optional PutStatisticResponse and stores its send interval, message id and
 * message. Every failure, including a null statistic, returns false instead of throwing.
 */
using System;
using Newtonsoft.Json;
using System.Text;
using System.Net.Http;
using Aws4RequestSigner;
using System.Net.Http.Headers;
using Android.Runtime;
using Xamarin.Forms;
using static FourTwelve2.FeatureService;

[assembly: Dependency( typeof( FourTwelve2.Droid.GameService ) )]

namespace FourTwelve2.Droid
{
    [Preserve(AllMembers = true)]
    public class GameService : IGameService
    {
        public async System.Threading.Tasks.Task<bool> SendStatisticAsync( GameStatistic gameStatistic, IFeatureService featureService )
        {
            try
            {
                if( gameStatistic == null ) return false;
                IUserSettings userSettings = DependencyService.Get<IUserSettings>( DependencyFetchTarget.GlobalInstance );

                string userId = GetUserId();
                // A missing settings service gives an empty culture here rather than an error.
                string culture = userSettings?.GetSelectedLanguage() ?? string.Empty;
                string features = DetermineEnabledFeatures( featureService );
                HttpContent content = new StringContent( CreateJsonGameStatistic( gameStatistic, userId, culture, features ), Encoding.UTF8, "application/json" );

                using( var client = new HttpClient() )
                {
                    // AccessKey
                    const string ACCESS_KEY = "YOUR_AWS_ACCESS_KEY";

                    // SecretKey
                    const string SEC_KEY = "YOUR_AWS_SECRET_KEY";

                    // The environment variable, when set, overrides the fixed endpoint.
                    Uri uri = new Uri( Environment.GetEnvironmentVariable( "FOURTWELVE_STATISTICS_URL" ) ?? "https://statistics-api.example/beta/gamestatistics" );

                    var signer = new AWS4RequestSigner( ACCESS_KEY, SEC_KEY );

                    HttpRequestMessage requestMessage = new HttpRequestMessage
                    {
                        Method = HttpMethod.Post,
                        RequestUri = uri,
                        Content = content
                    };

                    // Signing happens after method, URI and body are set, because a Signature
                    // Version 4 signature covers them.
                    requestMessage = await signer.Sign( requestMessage, "execute-api", "eu-central-1", null );

                    HttpResponseMessage response = await client.SendAsync( requestMessage );

                    // The return value depends only on the HTTP status; a reply that cannot be
                    // parsed is ignored and does not turn success into failure.
                    if( response.IsSuccessStatusCode )
                    {
                        string srvResp = await response.Content.ReadAsStringAsync(); // SendInterval

                        try // updating
                        {
                            if( ! string.IsNullOrEmpty( srvResp ) )
                            {
                                PutStatisticResponse statisticResponse = JsonConvert.DeserializeObject<PutStatisticResponse>( srvResp );
                                if( statisticResponse != null )
                                {
                                    // A SendInterval of 0, which is also what a missing field
                                    // gives, keeps the stored interval. MsgId and Msg are always
                                    // overwritten, so a reply without them stores 0 and null.
                                    if( statisticResponse.SendInterval != 0 )
                                    {
                                        userSettings.SetSendInterval( statisticResponse.SendInterval );
                                    }

                                    userSettings.SetServerMsgId( statisticResponse.MsgId );
                                    userSettings.SetServerMsg( statisticResponse.Msg );
                                }
                            }
                        }
                        catch( Exception )
                        {
                            // ignore
                        }
                    }

                    return response.IsSuccessStatusCode;
                }
            }
            catch( Exception )
            {
            }

            return false;
        }



        /// <summary>
        /// Builds one letter per checked feature, turning it upper case when the feature is
        /// enabled. 'a' minus 32 is 'A', so the result is "a" or "A". Any argument that is not a
        /// FeatureService, including null, gives "unsafe".
        /// </summary>
        private string DetermineEnabledFeatures( IFeatureService featureService )
        {
            if( !( featureService is FeatureService fs ) ) return "unsafe";

            char[] az = new char[] { 'a' };
            string[] feats = new string[] { "Feat701" };

            for( int n = 0; n < az.Length; n++ )
            {
                if( fs.IsFeatureEnabled( feats[ n ] ) )
                {
                    az[ n ] -= (char)32;
                }
            }

            return new string( az );
        }

        private string CreateJsonGameStatistic( GameStatistic gameStatistic, string userId, string culture, string enabledFeatures )
        {
            JsonGameStatistic jgs = new JsonGameStatistic( userId, culture, enabledFeatures, gameStatistic );
            return ConvertToJson( jgs );
        }

        private string ConvertToJson( JsonGameStatistic jsonObject )
        {
            return JsonConvert.SerializeObject( jsonObject );
        }



        /// <summary>
        /// Json.NET writes the public properties and the public array fields. Device and AppInfo
        /// are skipped, but Idiom, VersionString, Release and Build are read through them, so both
        /// must be set before serializing.
        /// </summary>
        private sealed class JsonGameStatistic
        {
            public string UserId { get; set; }

            public string Culture { get; set; }

            public int TotalPlayed { get; set; }
            public int TotalStarted { get; set; }

            /// <summary>
            /// One slot per GameModel value from 0 to 7; slots for variants absent from the
            /// statistic stay 0.
            /// </summary>
            public int[] PvTotals = new int[ GAMEVARIANTCOUNT ];
            public int[] SvTotals = new int[ GAMEVARIANTCOUNT ];

            public int FirstDay { get; set; }
            public int LastDay { get; set; }
            public int[] VFirst = new int[ GAMEVARIANTCOUNT ];
            public int[] VLast = new int[ GAMEVARIANTCOUNT ];

            public string AtoZ { get; set; }

            public int[] OdoTotals = new int[ GAMEVARIANTCOUNT ];
            public int PlayedDays { get; set; }


            [JsonIgnore]
            public DeviceInformation Device { get; }            

            [JsonIgnore]
            public AppInformation AppInfo { get; set; }


            public string Idiom
            {
                get { return this.Device.Idiom; }
            }

            public string VersionString
            {
                get { return this.Device.VersionString; }
            }

            public int Release
            {
                get { return this.AppInfo.Release; }
            }

            public string Build
            {
                get { return this.AppInfo.Build; }
            }


            [JsonIgnore]
            private const int GAMEVARIANTCOUNT = 8;

            public JsonGameStatistic( string userId, string culture, string enabledFeatures, GameStatistic statistic )
            {
                this.UserId = userId;
                this.Culture = culture;
                this.AtoZ = enabledFeatures;

                this.Device = new DeviceInformation();
                this.AppInfo = new AppInformation();

                FillFromStatistic( statistic );
            }


            /// <summary>
            /// Negative per-variant counts are clamped to 0 before sending. VariantPlayed must not
            /// be null here.
            /// </summary>
            private void FillFromStatistic( GameStatistic statistic )
            {
                TotalPlayed = statistic.TotalPlayed;
                TotalStarted = statistic.TotalStarted;
                PlayedDays = statistic.DaysPlayed;

                FirstDay = CalculateDay( statistic.FirstPlayedDay );
                LastDay = CalculateDay( statistic.LastPlayedDay );

                for( int n = 0; n < GAMEVARIANTCOUNT; n++ )
                {
                    if( statistic.VariantPlayed.TryGetValue( (GameModel)n, out GameModelStatistic value ) )
                    {
                        PvTotals[ n ] = Math.Max( 0, value.TotalPlayed );
                        SvTotals[ n ] = Math.Max( 0, value.TotalStarted );
                        OdoTotals[ n ] = Math.Max( 0, value.OdoPlayed );
                        VFirst[ n ] = CalculateDay( value.FirstDay );
                        VLast[ n ] = CalculateDay( value.LastDay );
                    }
                }
            }


            /// <summary>
            /// DateTime.MinValue means no day recorded and becomes 0. Any other date becomes
            /// year*10000 + month*100 + day, so month 3, day 5 contributes 305 and the digits read
            /// as year, month, day.
            /// </summary>
            private static int CalculateDay( DateTime dt )
            {
                if( dt == DateTime.MinValue ) return 0;

                return dt.Year * 10000 + dt.Month * 100 + dt.Day;
            }
        }



        /// <summary>
        /// Fields missing from the reply deserialize to 0 or null.
        /// </summary>
        private sealed class PutStatisticResponse
        {
            public int SendInterval { get; set; }
            public int MsgId { get; set; }
            public string Msg { get; set; }
        }



        private static string ConvertBack( byte[] bArr )
        {
            var s = Encoding.UTF8.GetString( bArr );
            return s;
        }


        /// <summary>
        /// Unlike the culture lookup, this does not guard against missing settings; the resulting
        /// exception is caught in SendStatisticAsync, which then returns false.
        /// </summary>
        private string GetUserId()
        {
            IUserSettings userSettings = DependencyService.Get<IUserSettings>( DependencyFetchTarget.GlobalInstance );
            return userSettings.EnsureUserId();
        }
    }
}
