/*
 * Cache controls per request: add vary-by headers or parameters, or turn off server caching.
 */
using System.Web;

namespace Talvotra.Ape
{
	internal interface IIISCache
	{
		void AddVaryByHeaders( string value );

		void SetNoServerCaching();

		void AddVaryByParams( string s );
	}
}
