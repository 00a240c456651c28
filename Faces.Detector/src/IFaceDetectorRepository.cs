/*
 * Detector data access that checks whether a preview file is processed and adds faces for a media
 * item.
 */
using System.Collections.Generic;
using Faces.Common;

namespace Faces.Detector;

public interface IFaceDetectorRepository : IAppDbContext
{
    bool FileProcessed(string previewPath);
    void AddFaces(IList<Face> newfaces, long mediaItemId);
}
