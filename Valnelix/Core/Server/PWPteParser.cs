using System.Net;

using Valnelix.Net.PTE;
using Valnelix.Net.PTE.Parser;

namespace Valnelix.Core.Server
{
    /// <summary>
    /// The template parser of the web server: the PTE parser with the product's own words, the
    /// static object "valnelix" (also "calberix") and the constructors of the database objects
    /// (appliance(), group(), module(), network(), room(), schedule(), tariff()).
    /// </summary>
    public class PWPteParser : PteParser
    {
        public PWPteParser( HttpListenerContext ctx, string root, string scriptpath, string sessionid )
            : base( ctx, sessionid, root, scriptpath, new CustomWordHandler( ParseWord ) )
        {
        }

        private static object ParseWord( PteExpression expr, string name )
        {
            switch( name )
            {
                case "valnelix":
                case "calberix":
                    return new PteValnelix();
            }
            return PteDBObject.Construct( expr, name );
        }

        /// <summary>
        /// Reading log data takes the web server feature of the licence.
        /// </summary>
        public static void CheckFeature()
        {
            if( !PWApplication.F_Webserver )
                throw new PteException( "Not allowed by license: log data." );
        }

        /// <summary>
        /// Changing the configuration takes the extended scripting feature of the licence.
        /// </summary>
        public static void CheckConfigFeature()
        {
            if( !PWApplication.F_ExtendedScripting )
                throw new PteException( "Not allowed by license: configuration changes." );
        }
    }
}
