/*
 * Declares a disposable export tool. It opens a document, burns asset paths to DVD with an
 * optional BurnImageType, uploads database objects to a named provider, and raises Shutdown.
 */
using System.Collections.Generic;
using Braveren.AppFramework;
using Braveren.NGStudio.Api.Export;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.Api
{
	public interface IExportTool : IPublicInterface, System.IDisposable
	{
		void Open(IDocument document);
		void BurnDVD(IList<string> assets);
		void BurnDVD(IList<string> assets, BurnImageType burnImageType);
		void UploadFiles(IList<IDbObject> assets, string UploadProviderName);

		event System.Action Shutdown;
	}
}
