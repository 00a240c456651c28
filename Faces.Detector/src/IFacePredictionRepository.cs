/*
 * Data access used by FacePrediction, which assigns DbContext before any query. FacePrediction
 * reads person ids, faces, ignored faces and per-person faces, then calls UpdateFace for each face
 * it changes.
 */
using System;
using System.Collections.Generic;
using Faces.Common;

namespace Faces.Detector;

public interface IFacePredictionRepository : IAppDbContext
{
    IEnumerable<Guid> GetPersonsId(Guid personId);
    IDictionary<Guid, IEnumerable<FacePrd>> GetFacesByPersons(IEnumerable<Guid> personIds);
    IEnumerable<FacePrd> GetFaces();
    void UpdateFace(FacePrd facePrd);
    IEnumerable<FacePrd> GetIgnoreFaces();
    List<Person> GetPersons(Guid personId);
    IList<Prediction> GetPredictions();
    void SavePredictions(IList<Prediction> addPredictions, IList<Prediction> removePredictions);
    void SaveFaces();
}
