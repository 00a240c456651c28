namespace Faces.Common
{
    /// <summary>
    /// Face.State values that prediction sets; 0 is a face still to classify.
    /// </summary>
    public enum PredictState
    {
        Predict = 1,
        Neural = 2,
        Ignore = 3
    }
}
