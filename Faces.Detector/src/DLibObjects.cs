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
    /// <summary>
    /// Holds the dlib models shared across messages. Both model files must sit next to the
    /// executing assembly.
    /// </summary>
    public class DLibObjects
    {
        private readonly string pathShape;
        private readonly string recShape;
        private readonly FrontalFaceDetector detector;
        private readonly ShapePredictor shapePredictor;
        private readonly LossMetric lossMetric;

        public DLibObjects(IConfiguration configuration)
        {
            pathShape = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            pathShape = Path.Combine(pathShape, "landmodel.dat");

            recShape = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            recShape = Path.Combine(recShape, "model.dat");

            detector = Dlib.GetFrontalFaceDetector();
            shapePredictor = ShapePredictor.Deserialize(pathShape);
            lossMetric = LossMetric.Deserialize(recShape);
        }
        public FrontalFaceDetector Detector => detector;
        public ShapePredictor ShapePredictor => shapePredictor;
        public LossMetric LossMetric => lossMetric;

        /// <summary>
        /// Releases the native dlib objects; nothing may use Detector, ShapePredictor or LossMetric
        /// after this.
        /// </summary>
        public void Dispose()
        {
            lossMetric?.Dispose();
            shapePredictor?.Dispose();
            detector?.Dispose();
        }
    }
}
