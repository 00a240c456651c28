/*
 * Loads the dlib face models once and shares them: the built-in frontal face detector, a shape
 * predictor read from landmodel.dat and a metric network read from model.dat. Both files sit
 * beside the executing assembly. Dispose releases the three objects in reverse order of creation.
 */
using DlibDotNet;
using DlibDotNet.Dnn;
using Microsoft.Extensions.Configuration;
using Microsoft.Win32;
using Serilog;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Text.Json;
using System.Text.Json.Serialization;
using Faces.Detector;

namespace Faces.Detector
{
    public class DLibObjects
    {
        private readonly string shapeModelPath;
        private readonly string recognitionModelPath;
        private readonly FrontalFaceDetector detector;
        private readonly ShapePredictor shapePredictor;
        private readonly LossMetric lossMetric;

        public DLibObjects(IConfiguration configuration)
        {
            // Both model files are resolved against the directory of the running assembly, not the
            // working directory, so they must be deployed next to the binaries.
            shapeModelPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            shapeModelPath = Path.Combine(shapeModelPath, "landmodel.dat");

            recognitionModelPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            recognitionModelPath = Path.Combine(recognitionModelPath, "model.dat");

            detector = Dlib.GetFrontalFaceDetector();
            shapePredictor = ShapePredictor.Deserialize(shapeModelPath);
            lossMetric = LossMetric.Deserialize(recognitionModelPath);
        }
        public FrontalFaceDetector Detector => detector;
        public ShapePredictor ShapePredictor => shapePredictor;
        public LossMetric LossMetric => lossMetric;

        public void Dispose()
        {
            lossMetric?.Dispose();
            shapePredictor?.Dispose();
            detector?.Dispose();
        }
    }
}
