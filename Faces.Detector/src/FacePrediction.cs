/*
 * Reassigns faces in a catalog database to people by comparing face descriptor vectors. Process
 * opens a context for the catalog and loads the faces to examine, the ignored faces and the faces
 * of the related persons. Predict then gives each face the nearest person, puts it in the ignored
 * state, or leaves it unchanged. GetMinimalDelta supplies every distance as the smallest Euclidean
 * length between one descriptor and a set of others. The repository uses the context assigned here
 * for one Process call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Faces.Common;
using DlibDotNet;
using Microsoft.Extensions.Logging;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace Faces.Detector
{
    public class FacePrediction
    {
        private readonly IFacePredictionRepository repository;
        private readonly ILogger<FacePrediction> logger;

        public FacePrediction(IFacePredictionRepository repository, ILogger<FacePrediction> logger)
        {
            this.repository = repository ?? throw new ArgumentNullException(nameof(repository));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public void Process(string catalogDbName, Guid personId)
        {
            try
            {
                // The new context is assigned to the repository so its queries run against this
                // catalog, and it is disposed when Process returns.
                using var dbContext = this.repository.DbContext = this.repository.DbContextFactory.CreateDbContext(new[]{ catalogDbName });
                //person faces
                var personIds = this.repository.GetPersonsId(personId);
                // With no related person ids, or no faces to examine, there is nothing to compare,
                // so Process returns without writing.
                if (personIds.Count() == 0)
                    return;
                var faces = this.repository.GetFaces();
                //если нет ни одной обработанной персоны то выходим
                if (faces.Count() == 0)
                    return;

                var ignoreFaces = this.repository.GetIgnoreFaces();
                var persons = this.repository.GetFacesByPersons(personIds);

                this.Predict(faces, ignoreFaces, persons);
            }
            catch (Exception ex)
            {
                // Any failure, including opening the database, is logged as a warning and
                // swallowed, so the caller sees Process as completed.
                logger.LogWarning(ex, string.Empty);
            }
        }

        /// <summary>
        /// Returns float.MaxValue when no destination face other than the source itself has an
        /// allowed state; callers treat that as no match.
        /// </summary>
        private float GetMinimalDelta(FacePrd sourceFace, IEnumerable<FacePrd> destinationFaces, int[] allowedState)
        {
            // Rows 0 means a dynamic row count and columns 1, so each descriptor becomes a column
            // vector of its own length.
            var matrixSize = new MatrixTemplateSizeParameter(0, 1);
            var delta = float.MaxValue;
            //минимальная дельта для предсказанных персон поиск расстояния по векторам с сохранением дельта
            foreach (var face in destinationFaces)
            {
                if (!allowedState.Contains(face.State))
                    continue;
                if (face.Id == sourceFace.Id)
                    continue;
                using (var source = new Matrix<float>(matrixSize, sourceFace.Descriptor))
                {
                    using var dest = new Matrix<float>(matrixSize, face.Descriptor);
                    float currDelta;
                    using (var substract = source - dest)
                    {
                        // Length is the Euclidean norm of the difference; for descriptors (0, 0)
                        // and (0.3, 0.4) it gives 0.5.
                        currDelta = Dlib.Length(substract);
                    }
                    if (currDelta < delta)
                        delta = currDelta;
                }
            }

            return delta;
        }

        private void Predict(IEnumerable<FacePrd> faces, IEnumerable<FacePrd> ignored, IDictionary<Guid, IEnumerable<FacePrd>> persons)
        {
            var saveCount = 0;
            var allCount = 0;
            foreach (var face in faces)
            {
                float minDelta = float.MaxValue;
                Guid minId = Guid.Empty;
                float ignoreDelta = float.MaxValue;
                //есть ли игнорированные лица
                if (ignored.Count() > 0)
                {
                    // Ignored faces are compared across states 0, 1, 2, 4, 5 and 6, while person
                    // faces below count only in state 0.
                    ignoreDelta = this.GetMinimalDelta(face, ignored, new[]{0, 1, 2, 4, 5, 6});
                }
                

                foreach (var person in persons)
                {
                    var currDelta = this.GetMinimalDelta(face, person.Value, new[] { 0 });
                    //для сохранения минимальной дельта и перса для назначения
                    if (currDelta < minDelta)
                    {
                        minDelta = currDelta;
                        minId = person.Key;
                    }
                    // A distance under 0.2 stops the search, so a later person cannot replace this
                    // one even if it is closer.
                    if (minDelta < 0.2)
                        break;
                }

                //если для игнорированных лиц найдена минимальная дельта то имеющихся перс удаляется, а лицо переходит в игнорированное состояние
                if (ignoreDelta < minDelta)
                {
                    if (face.PersonId.HasValue)
                        saveCount++;
                    face.Distance = 0;
                    face.PersonId = null;
                    face.State = (int)PredictState.Ignore;
                    // Setting minDelta to 1.0 makes the 0.45 check below fail, so a face made
                    // ignored is not also assigned a person in the same pass.
                    minDelta = 1.0f;


					this.repository.UpdateFace(face);
                }

                // A face is assigned only when a person was found within 0.45. For example, 0.3
                // gives Predict, 0.15 gives Neural and 0.5 leaves the face untouched.
                if (!(minDelta > 0.45 || minId.Equals(Guid.Empty)))
                {
                    // saveCount counts faces whose person or stored distance actually changes.
                    if (face.PersonId != minId)
                        saveCount++;
                    else
                    {
                        if (face.Distance != minDelta)
                            saveCount++;
                    }
                    face.Distance = minDelta;
                    face.PersonId = minId;
                    face.State = minDelta < 0.2 ? (int)PredictState.Neural : (int)PredictState.Predict;
					this.repository.UpdateFace(face);
				}

				// Counts above 50 are folded into allCount and the running count restarts.
				if (saveCount > 50)
                {
                    allCount += saveCount;
                    saveCount = 0;
                }
            }

            allCount += saveCount;
        }
    }
}
