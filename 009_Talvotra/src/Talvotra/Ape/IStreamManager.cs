/*
 * Named input and output filters are added, installed or cleared; output setup takes the parent
 * stream by reference.
 */
using System.Web;
using System.IO;

namespace Talvotra.Ape
{
	interface IStreamManager
	{
		Stream SetOutputFilters( ref Stream parentFilter );

		bool AddOutputFilterByName( string filterName );

		void ClearOutputFilters();

		void SetInputFilters();

		bool AddInputFilterByName( string filterName);

		void ClearInputFilters();
	}
}
