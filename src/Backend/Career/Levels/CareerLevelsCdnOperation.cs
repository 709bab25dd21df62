/*
 * Resolves a relative JSON path through AppConfig.ResolveCdnUri when the operation is constructed,
 * and hands it to the base operation, whose result is a list of main levels with their sublevels.
 */
using System.Collections.Generic;
using System.Threading;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Settings;
using Firebase.Firestore;

namespace Sydenor.Backend.Career.Levels
{
	public class CareerLevelsCdnOperation : BaseCdnOperation<List<CareerMainLevelData>>
	{
		private const string FeatureRelativePath = @"/career/career.json";
		
		public CareerLevelsCdnOperation( CancellationToken cancellationToken = default ) 
			: base( AppConfig.ResolveCdnUri( FeatureRelativePath ), cancellationToken: cancellationToken ) {}
	}
}
