/*
 * Finds faces in one preview image, computes a descriptor for each and stores them for the media
 * item. Process checks the input, opens a catalog context on the repository, skips files already
 * processed or missing, and passes the shared dlib objects to DetectFaces. DetectFaces loads the
 * image rotated as the message says, scales it down and finds faces. For each face it saves or
 * reuses a JPEG chip under the catalog's thumbnail folder and runs the metric network on that
 * chip. Dispose only forces a garbage collection.
 */
using DlibDotNet;
using DlibDotNet.Dnn;
using Faces.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Faces.Contracts;

namespace Faces.Detector
{
    public class FaceDetector : IDisposable
    {
        private readonly IFaceDetectorRepository repository;
        private readonly ILogger<FaceDetector> logger;
        private readonly DLibObjects dLib;
        public FaceDetector(IFaceDetectorRepository repository, ILogger<FaceDetector> logger, DLibObjects dLib)
        {
            this.repository = repository ?? throw new ArgumentNullException(nameof(repository));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.dLib = dLib ?? throw new ArgumentNullException(nameof(dLib));
        }

        /// <summary>
        /// catalogDbName selects the database and thumbnail folder; within this method the
        /// message's own CatalogDbName appears only in log text.
        /// </summary>
        public void Process(DetectFaces detectFacesMessage, string catalogDbName)
        {
            if (detectFacesMessage == null)
            {
                throw new ArgumentNullException(nameof(detectFacesMessage));
            }
            if (string.IsNullOrEmpty(detectFacesMessage.PreviewPath))
            {
                throw new ArgumentException("filePath not defined");
            }

            // Assigning inside using gives the repository its context and disposes it when
            // processing ends, early returns included.
            using (repository.DbContext = repository.DbContextFactory.CreateDbContext(new string[] { catalogDbName }))
            {
                if (repository.FileProcessed(detectFacesMessage.PreviewPath))
                {
                     logger.LogDebug($"Catalog: {detectFacesMessage.CatalogDbName} Media Item: {detectFacesMessage.MediaItemId} skip - file already processed");
                    return;
                }
                if (!File.Exists(detectFacesMessage.PreviewPath))
                {
                    logger.LogDebug($"Catalog: {detectFacesMessage.CatalogDbName} Media Item: {detectFacesMessage.MediaItemId} skip - preview file path not found {detectFacesMessage.PreviewPath}");
                    return;
                }
                var facesPath = DesignTimeDbContextFactory.GetThumbPath(catalogDbName);

                // Detection failures are logged inside DetectFaces, so a failed image still
                // reaches AddFaces with the faces found before the failure, possibly none.
                var faces = DetectFaces(detectFacesMessage, dLib.Detector, dLib.ShapePredictor, dLib.LossMetric, facesPath);
                repository.AddFaces(faces, detectFacesMessage.MediaItemId);
                logger.LogDebug($"Catalog: {detectFacesMessage.CatalogDbName} Media Item: {detectFacesMessage.MediaItemId} Detected faces: {faces.Count}");
            }
        }

        private IList<Face> DetectFaces(DetectFaces df, FrontalFaceDetector detector, ShapePredictor sp, LossMetric net, string facesPath)
        {
            var facesDecriptors = new List<Face>();

            try
            {
                using (var img = LoadOrientedImageAsMatrix(df, facesPath))
                {
                    // ratio brings the shorter side to 1000 pixels: a 4000×3000 image gives
                    // 1000/3000 ≈ 0.333, or about 1333×1000. A shorter side of 1000 or less gives
                    // ratio ≥ 1, which is reset to 1, and the image is left alone.
                    double ratio = 1;
                    if (img.Rows > img.Columns)
                    {
                        ratio = 1000.0 / img.Columns;
                    }
                    else
                    {
                        ratio = 1000.0 / img.Rows;
                    }
                    if (ratio < 1)
                    {
                        // With DoNotResize the image keeps full size even though ratio stays below
                        // 1; the rectangle branch below depends on that.
                        if (!df.DoNotResize)
                        {
                            Dlib.ResizeImage(img, ratio);
                        }
                    }
                    else
                    {
                        ratio = 1;
                    }

                    var faceRects = detector.Operator(img);
                    foreach (var faceRect in faceRects)
                    {
                        var face = new Face();
                        face.Id = Guid.NewGuid();
                        face.MediaItemId = df.MediaItemId;
                        face.Parent = Utils.GetDeterministicHashCode(df.PreviewPath);

                        using (var shape = sp.Detect(img, faceRect))
                        {
                            if (!df.DoNotResize)
                            {
                                // Resized image: the shape rectangle is stored as detected, in
                                // resized-image pixels.
                                face.FaceRect = new Common.Rectangle(shape.Rect.Left, shape.Rect.Top, (int)shape.Rect.Width, (int)shape.Rect.Height);
                            }
                            else
                            {
                                // Full-size image: coordinates are multiplied by ratio and
                                // rounded, e.g. left 900 at ratio 0.5 becomes 450; when ratio was
                                // reset to 1 they are unchanged.
                                var left = Convert.ToInt32(Math.Round(shape.Rect.Left * ratio));
                                var top = Convert.ToInt32(Math.Round(shape.Rect.Top * ratio));
                                var width = Convert.ToInt32(Math.Round(shape.Rect.Width * ratio));
                                var height = Convert.ToInt32(Math.Round(shape.Rect.Height * ratio));
                                face.FaceRect = new Common.Rectangle(left, top, width, height);
                            }

                            // The chip name hashes FilePath together with the rectangle's hash
                            // code, so a repeated detection can find an existing chip below.
                            var prefix_str = df.FilePath + face.FaceRect.GetHashCode().ToString();
                            logger.LogDebug(face.FaceRect.ToString());
                            int hashCode = Utils.GetDeterministicHashCode(prefix_str);

                            // Chips are sharded by the leading digits of the absolute hash: hash
                            // -123456 gives str 123456 and the file 1\12\-123456.jpg under
                            // facesPath.
                            var str = Math.Abs(hashCode).ToString();
                            var file = Path.Combine(facesPath, str.Substring(0, 1) + "\\" + str.Substring(0, 2) + "\\" + hashCode.ToString() + ".jpg");
                            var fileDir = Path.GetDirectoryName(file);
                            if (!Directory.Exists(fileDir))
                            {
                                Directory.CreateDirectory(fileDir);
                            }
                            Matrix<RgbPixel> face_chip = null;
                            // A new chip is cut as a 150-pixel aligned face with 0.25 padding from
                            // the shape landmarks and saved at JPEG quality 90. An existing file
                            // is loaded instead, so the descriptor then comes from the stored
                            // chip.
                            if (!File.Exists(file))
                            {
                                using (var chipDetails = Dlib.GetFaceChipDetails(shape, 150, 0.25))
                                {
                                    face_chip = Dlib.ExtractImageChip<RgbPixel>(img, chipDetails);
                                    Dlib.SaveJpeg(face_chip, file, 90);
                                }
                            }
                            else
                            {
                                face_chip = Dlib.LoadImageAsMatrix<RgbPixel>(file);
                            }
                      
                            // descriptor
                            using (var result = net.Operator(new Matrix<RgbPixel>[] { face_chip }))
                            {
                                face.FileName = file;
                                // The network gets a one-chip batch, so only the first output is
                                // used; its values become the descriptor that clustering compares.
                                face.Descriptor = result.First().ToArray();
                            }

                            if (face_chip != null)
                            {
                                face_chip.Dispose();
                            }
                        }
                        facesDecriptors.Add(face);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure ends detection for this image: faces already added are returned, the
                // rest are lost, and only a warning is logged.
                logger.LogWarning(ex, string.Empty);
            }
            return facesDecriptors;
        }

   
        private Matrix<RgbPixel> LoadOrientedImageAsMatrix(DetectFaces df, string facesPath)
        {

            // Orientation 6, 3 and 8 rotate the image by 3π/2, π and π/2 radians; any other value
            // loads it unrotated.
            switch (df.Orientation)
            {
                case 6:
                    return Rotate(df.PreviewPath, Math.PI + (Math.PI / 2.0), df.MediaItemId);
                case 3:
                    return Rotate(df.PreviewPath, Math.PI, df.MediaItemId);
                case 8:
                    return Rotate(df.PreviewPath, Math.PI / 2.0, df.MediaItemId);
                default:
                    // Path.Combine returns PreviewPath unchanged when it is rooted, so only a
                    // relative path is resolved against facesPath; the rotate branches read
                    // PreviewPath directly.
                    return Dlib.LoadImageAsMatrix<RgbPixel>(Path.Combine(facesPath, df.PreviewPath));
            }
        }

        private void RotateTestVersion1(DetectFaces df)
        {
            var path = df.PreviewPath;
            var angles = new[] { 0.0, Math.PI / 2.0, Math.PI, Math.PI + (Math.PI / 2.0) };
            foreach (var angle in angles)
            {
                using (var img = Dlib.LoadImage<RgbPixel>(path))
                using (var rotatedImage = new Array2D<RgbPixel>())
                {
                    Dlib.RotateImage(img, rotatedImage, angle, InterpolationTypes.Quadratic);
                    Dlib.SavePng(rotatedImage, $"D:\\{df.MediaItemId} - {angle}.png");
                }
            }
        }

        private Matrix<RgbPixel> Rotate(string previewPath, double radian, long mediaItemId)
        {
            using (var img = Dlib.LoadImage<RgbPixel>(previewPath))
            using (var rotatedImage = new Array2D<RgbPixel>())
            {
                Dlib.RotateImage(img, rotatedImage, radian, InterpolationTypes.Quadratic);
                // The caller disposes the returned Matrix through its using block.
                return new Matrix<RgbPixel>(rotatedImage);
            }
        }

        public void Dispose()
        {
            // GC fix https://github.com/DlibDotNet/DlibDotNet/issues/376 - https://github.com/DlibDotNet/DlibDotNet/issues/398
            GC.Collect();
        }
    }
}
