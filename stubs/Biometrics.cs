// Stand-in for the fingerprint SDK's subjects, fingers, templates and matching results, which
// can't be had here. A template is the finger image reduced to a grey grid, and two templates
// match by how little their grids differ.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Reflection;

namespace Neurotec.Biometrics
{
    public enum NBiometricStatus
    {
        None, Ok, BadDynamicRange, BadExposure, BadObject, BadObjectSequence, BadPosition, BadSharpness, BadSize, BadSpeed,
        Canceled, CaptureError, CleaningNeeded, CommunicationError, Conflict, DuplicateFound, DuplicateId, IdNotFound,
        IncompatibleSamples, IncompatibleSource, InternalError, InvalidFieldValue, InvalidId, InvalidOperation,
        InvalidPropertyValue, InvalidQuery, InvalidSampleResolution, MatchNotFound, ObjectMissing, ObjectNotFound,
        ObjectsNotRemoved, OperationNotActivated, OperationNotSupported, SourceError, SourceMissing, SourceNotFound,
        SpoofDetected, Timeout, TooClose, TooEast, TooFar, TooFast, TooFewFeatures, TooFewObjects, TooFewSamples, TooHard,
        TooLong, TooManyObjects, TooNarrow, TooNorth, TooShort, TooSkewed, TooSlow, TooSoft, TooSouth, TooWest, TooWide,
        WrongDirection, WrongHand
    }

    public enum NBiometricType { None, Finger }

    public enum NTemplateSize { Small, Medium, Large }

    public enum NMatchingSpeed { Low, Medium, High }

    public enum NBiometricCaptureOptions { None, Stream }

    [Flags]
    public enum NBiometricOperations { None = 0, Capture = 1, CreateTemplate = 2, Enroll = 4, Identify = 8 }

    public class NTemplate
    {
        private const int Side = 16;

        /// <summary>
        /// This stub accepts only a 256-byte buffer, its 16 by 16 grey grid, and throws on any
        /// other length; the SDK's templates are its own serialized records of extracted finger
        /// features, not reduced images.
        /// </summary>
        public NTemplate(byte[] buffer)
        {
            if (buffer.Length != Side * Side) throw new ArgumentException("Not a template");
            Buffer = buffer;
        }

        internal byte[] Buffer { get; private set; }

        internal static byte[] FromImage(Bitmap image)
        {
            byte[] grid = new byte[Side * Side];
            using (Bitmap reduced = new Bitmap(image, Side, Side))
                for (int i = 0; i < grid.Length; i++) grid[i] = (byte)(reduced.GetPixel(i % Side, i / Side).GetBrightness() * 255);
            return grid;
        }

        /// <summary>Contrast of the grid, from 0 to 100.</summary>
        internal static byte Quality(byte[] grid)
        {
            double mean = 0, variance = 0;
            foreach (byte b in grid) mean += b / (double)grid.Length;
            foreach (byte b in grid) variance += (b - mean) * (b - mean) / grid.Length;
            return (byte)Math.Min(100, Math.Sqrt(variance) * 100 / 128);
        }

        /// <summary>100 for equal grids, down to 0 for opposite ones.</summary>
        internal static int Match(byte[] a, byte[] b)
        {
            int difference = 0;
            for (int i = 0; i < a.Length; i++) difference += Math.Abs(a[i] - b[i]);
            // Scores here stay between 0 and 100 and come from grey-level difference: grids
            // differing by 51 in every byte give 100 - 100*51*256/(255*256) = 80. The SDK's scores
            // come from feature matching and are not capped at 100.
            return 100 - 100 * difference / (255 * a.Length);
        }
    }

    public class NFingerObject
    {
        public byte Quality { get; set; }
    }

    public class NFinger : INotifyPropertyChanged
    {
        private NBiometricStatus status;

        public event PropertyChangedEventHandler PropertyChanged;

        public Bitmap Image { get; set; }
        public NBiometricCaptureOptions CaptureOptions { get; set; }
        public List<NFingerObject> Objects { get; } = new List<NFingerObject>();

        public NBiometricStatus Status
        {
            get { return status; }
            set
            {
                status = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Status"));
            }
        }
    }

    public class NMatchingResult
    {
        public string Id { get; set; }
        public int Score { get; set; }
    }

    public class NSubject
    {
        public string Id { get; set; }
        public List<NFinger> Fingers { get; } = new List<NFinger>();
        public List<NMatchingResult> MatchingResults { get; } = new List<NMatchingResult>();
        internal byte[] Template { get; private set; }

        public void SetTemplate(NTemplate template)
        {
            Template = template.Buffer;
        }

        public byte[] GetTemplateBuffer()
        {
            return Template;
        }
    }

    public class NBiometricTask
    {
        internal NBiometricTask(NBiometricOperations operations, NSubject subject)
        {
            Operations = operations;
            Subject = subject;
        }

        internal NBiometricOperations Operations { get; private set; }
        internal NSubject Subject { get; private set; }
        public NBiometricStatus Status { get; internal set; }
    }

    /// <summary>
    /// Properties written as "Name=Value;Name=Value", applied to the same-named properties of an object.
    /// </summary>
    public class NPropertyBag
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public static NPropertyBag Parse(string text)
        {
            NPropertyBag bag = new NPropertyBag();
            foreach (string pair in text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = pair.Split(new[] { '=' }, 2);
                bag.values[parts[0].Trim()] = parts.Length > 1 ? parts[1].Trim() : "";
            }
            return bag;
        }

        public void ApplyTo(object target)
        {
            foreach (KeyValuePair<string, string> value in values)
            {
                PropertyInfo property = target.GetType().GetProperty(value.Key);
                Type type = property.PropertyType;
                property.SetValue(target, type.IsEnum ? Enum.Parse(type, value.Value) : Convert.ChangeType(value.Value, type, CultureInfo.InvariantCulture));
            }
        }
    }
}
