namespace BRATEVEL.BTD.Common
{
    /// <summary>
    /// The detector model the program works with, and the values that go with it.
    /// </summary>
    public static class BTDModel
    {
        public enum SensorModels { NotSet, BTD200, BTD300 }

        /// <summary>
        /// Starts every line sent to or from the server, whatever the model.
        /// </summary>
        public const string MessagePrefix = "$BTD,";
        public const int DefaultBroadcastPort = 48800;
        public const int DefaultConnectionPort = 48801;
        /// <summary>
        /// Lowest detection range in decametres.
        /// </summary>
        public const int RangeMinDam = 10;

        public static SensorModels Model { get; private set; }

        public static string ModelName => Model == SensorModels.BTD200 ? "BTD-200" : Model == SensorModels.BTD300 ? "BTD-300" : "BTD";

        /// <summary>
        /// Highest detection range in decametres; until a model is set, the BTD-200's.
        /// </summary>
        public static int RangeMaxDam => Model == SensorModels.BTD300 ? 5600 : 8300;

        public static void SetBTDModel(SensorModels model)
        {
            Model = model;
        }
    }
}
