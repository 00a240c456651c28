/*
 * Stores face clustering results through an AppDbContext that is assigned from outside via
 * IAppDbContext before use. GetUnclustered reads faces without a SimilarClusterId using Dapper;
 * SaveClusters gives each non-empty cluster a new Guid, inserts a similarclusters row and points
 * its faces at it. Disposing the repository disposes the assigned context.
 */
using Dapper;
using Faces.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Microsoft.Extensions.Logging;
using System.Data.Common;

namespace Faces.Detector
{
	public class DbFaceClusteringRepository : IFaceClusteringRepository, IAppDbContext, IDisposable
	{
		private readonly IDesignTimeDbContextFactory<AppDbContext> contextFactory;

		private readonly ILogger<DbFaceClusteringRepository> logger;

		/// <summary>
		/// Null until IAppDbContext.DbContext is set; the data methods and Dispose all use it.
		/// </summary>
		private AppDbContext context;

		public DbFaceClusteringRepository(
			IDesignTimeDbContextFactory<AppDbContext> contextFactory,
			ILogger<DbFaceClusteringRepository> logger)
		{
			this.contextFactory = contextFactory ?? throw new ArgumentNullException(nameof(contextFactory));
			this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
		}

		public IDesignTimeDbContextFactory<AppDbContext> DbContextFactory => contextFactory;
		AppDbContext IAppDbContext.DbContext { set => context = value; }

		public IList<FaceVector> GetUnclustered() {

			DbConnection conn = context.Database.GetDbConnection();
			// Dapper runs on the context's DbConnection, so it has to be opened here; it stays
			// open for later calls on the same context.
			context.Database.OpenConnection();
			
			var facesVector = conn
			 .Query<FaceVector>(
			 @"select ""Id"", ""MediaItemId"", ""Descriptor"" from faces where ""SimilarClusterId"" is null;")
			 .ToList();
			
			return facesVector;
		}

		public void SaveClusters(IList<SimilarCluster> clusters) 
		{
			DbConnection conn = context.Database.GetDbConnection();
			context.Database.OpenConnection();

			foreach(var cluster in clusters)
			{
				if(cluster.Faces.Count == 0) 
				{
					logger.LogInformation("skip empty cluster");
					continue;
				}
					
				// The new id is written back to the caller's cluster object; each insert and face
				// update is a separate statement with no explicit transaction, so a failure midway
				// keeps the rows already written.
				cluster.Id  = Guid.NewGuid();
				conn.Execute(@"insert into similarclusters (""Id"", ""Time"", ""HashCode"") values (@Guid, now(), 0);", new {Guid = cluster.Id});
				
				foreach(var face in cluster.Faces)
				   conn.Execute(@"update faces set ""SimilarClusterId"" = @Guid where ""Id"" = @FaceId;", new{Guid = cluster.Id, FaceId = face.Id });
			}
		}

		public void SaveClusters1(IList<SimilarCluster> clusters) 
		{
			var cls = new List<SimilarCluster>();
			foreach(var cluster in clusters)
			{
				if(cluster.Faces.Count == 0) 
				{
					logger.LogInformation("skip empty cluster");
					continue;
				}
					
				cluster.Id  = Guid.NewGuid();
				cls.Add(cluster);
			}
			
			// Unlike SaveClusters, this adds clusters through EF change tracking and writes them
			// in a single SaveChanges call.
			context.SimilarClusters.AddRange(cls);
			context.SaveChanges();
		}

		protected virtual void Dispose(bool disposing) {
			if (disposing)
				context.Dispose();
		}

		public void Dispose() {
			Dispose(true);
		}

	}
}
