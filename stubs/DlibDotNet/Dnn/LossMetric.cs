// Stand-in for DlibDotNet's face-recognition network. The trained network (model.dat) is served by
// no registry, so no weights are read: each chip is described from its own pixels, its grey levels
// averaged over a grid of 16 rows by 8 columns of cells (128 values), less their mean, scaled to
// unit length. The same chip always gives the same descriptor.
namespace DlibDotNet.Dnn
{
    public class LossMetric : IDisposable
    {
        private const int GridRows = 16;
        private const int GridColumns = 8;

        public static LossMetric Deserialize(string path) => new LossMetric();

        public OutputLabels<Matrix<float>> Operator(IEnumerable<Matrix<RgbPixel>> images)
        {
            return new OutputLabels<Matrix<float>>(images.Select(Describe).ToList());
        }

        private static Matrix<float> Describe(Matrix<RgbPixel> image)
        {
            var sums = new double[GridRows * GridColumns];
            var counts = new int[sums.Length];
            for (var row = 0; row < image.Rows; row++)
            {
                for (var column = 0; column < image.Columns; column++)
                {
                    var pixel = image.Data[row * image.Columns + column];
                    var cell = row * GridRows / image.Rows * GridColumns + column * GridColumns / image.Columns;
                    sums[cell] += 0.299 * pixel.Red + 0.587 * pixel.Green + 0.114 * pixel.Blue;
                    counts[cell]++;
                }
            }
            var means = sums.Select((sum, i) => counts[i] == 0 ? 0 : sum / counts[i]).ToArray();
            var average = means.Average();
            var centred = means.Select(x => x - average).ToArray();
            var length = Math.Sqrt(centred.Sum(x => x * x));
            var descriptor = centred.Select(x => (float)(length == 0 ? 0 : x / length)).ToArray();
            return new Matrix<float>(descriptor, descriptor.Length, 1);
        }

        public void Dispose()
        {
        }
    }

    public class OutputLabels<T> : List<T>, IDisposable
    {
        internal OutputLabels(IEnumerable<T> labels) : base(labels)
        {
        }

        public void Dispose()
        {
        }
    }
}
