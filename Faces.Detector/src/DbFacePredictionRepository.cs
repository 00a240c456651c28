/*
 * Reads and writes the faces, persons and predictions of one catalog database. It mixes EF Core
 * queries on AppDbContext with raw SQL run through Dapper on that same context's connection. The
 * context is not created here: a caller assigns it through the IAppDbContext.DbContext setter, and
 * every query method needs that done first. Reads return faces waiting for a person, ignored faces
 * or faces per person. UpdateFace writes a face back by SQL, while SavePredictions and SaveFaces
 * flush tracked EF changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Dapper;
using Faces.Common;

namespace Faces.Detector
{
    class DbFacePredictionRepository : IFacePredictionRepository
    {
        private readonly IDesignTimeDbContextFactory<AppDbContext> contextFactory;
        private AppDbContext context;

        public IDesignTimeDbContextFactory<AppDbContext> DbContextFactory => contextFactory;

        /// <summary>
        /// Set-only, and the only way the context field gets a value; Dispose disposes whatever was
        /// assigned here.
        /// </summary>
        AppDbContext IAppDbContext.DbContext { set => context = value; }

        public DbFacePredictionRepository(IDesignTimeDbContextFactory<AppDbContext> contextFactory)
        {
            this.contextFactory = contextFactory;
        }
        public IEnumerable<Guid> GetPersonsId(Guid personId)
        {
            // A given id short-circuits to a one-item list without touching the database;
            // Guid.Empty means all persons.
            if (personId!=Guid.Empty)
            {
                return new List<Guid> { personId };
            }

            var connection = context.Database.GetDbConnection();
            // Dapper runs on the raw connection, so the connection is opened through EF first; the
            // same pattern comes before every SQL query here.
            context.Database.OpenConnection();
            return connection.Query<Guid>("select \"Id\" from persons;");
        }
        public List<Person> GetPersons(Guid personId)
        {
            IQueryable<Person> persons = context.Persons;
            if (personId != Guid.Empty)
            {                
                persons = persons.Where(x => x.Id == personId);
            }
            return persons.Include(x => x.Faces).ToList();
        }
        public IList<Prediction> GetPredictions()
        {
            return context.Predictions.ToList();
        }
        public IEnumerable<FacePrd> GetFaces()
        {
            var connection = context.Database.GetDbConnection();
            context.Database.OpenConnection();
            return connection.Query<FacePrd>("select \"Id\", \"Descriptor\", \"PersonId\", \"Distance\", \"State\" from faces where not \"Ignore\" and (\"State\" = 0 and \"PersonId\" is null);");
        }
        public IList<Face> GetFaces1()
        {
            // Unlike GetFaces, this EF filter also returns faces in UserConfirmClassification
            // state, whatever their PersonId.
            return context.Faces.Where(x => !x.Ignore && ((x.State == Face.ProcessState.NeedClassification && x.PersonId == null) || x.State == Face.ProcessState.UserConfirmClassification)).ToList();
        }
        public IEnumerable<FacePrd> GetIgnoreFaces()
        {
            var connection = context.Database.GetDbConnection();
            context.Database.OpenConnection();
            return connection.Query<FacePrd>("select \"Id\", \"Descriptor\", \"PersonId\", \"Distance\", \"State\" from faces where \"Ignore\"");
        }
        public IList<Face> GetIgnoreFaces1()
        {
            return context.Faces.Where(x => x.Ignore).ToList();
        }
        public void SavePredictions(IList<Prediction> addPredictions, IList<Prediction> removePredictions)
        {
            // Both sets are staged first and then written by one SaveChanges call, so additions
            // and removals are stored together.
            context.Predictions.AddRange(addPredictions);
            context.Predictions.RemoveRange(removePredictions);
            context.SaveChanges();
        }
        public void SaveFaces()
        {
            context.SaveChanges();
        }
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                context.Dispose();
            }
        }
        public void Dispose()
        {
            Dispose(disposing: true);
        }
        public IDictionary<Guid, IEnumerable<FacePrd>> GetFacesByPersons(IEnumerable<Guid> personIds)
        {
            var connection = context.Database.GetDbConnection();
            context.Database.OpenConnection();
            var faces = new Dictionary<Guid, IEnumerable<FacePrd>>();
            // Runs one query per id; a repeated id overwrites its earlier entry.
            foreach (var personId in personIds)
            {
                var sql = @"select ""Id"", ""Descriptor"", ""PersonId"", ""Distance"", ""State"" from faces where ""PersonId"" = @personId";
                faces[personId] = connection.Query<FacePrd>(sql, new { personId });
            }
            return faces;
        }
        public void UpdateFace(FacePrd face)
        {
            var connection = context.Database.GetDbConnection();
            context.Database.OpenConnection();

            // Writes through SQL, not the change tracker, so a tracked Face entity for the same
            // row is not refreshed.
            connection.Execute(@"update faces set ""PersonId"" = @PersonId, ""Distance"" = @Distance, ""State"" = @State where ""Id"" = @Id;", new {face.Id, face.PersonId, face.Distance, face.State} );
        }
    }
}
