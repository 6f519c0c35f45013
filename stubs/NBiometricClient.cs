// Stand-in for the fingerprint SDK's biometric client, which can't be had here. Its gallery is a
// list that Enroll fills and Clear empties; templates come from the finger image and identification
// compares them with the gallery's. A task runs on the thread pool; Cancel marks the ones running as
// cancelled.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Neurotec.Devices;

namespace Neurotec.Biometrics.Client
{
    public class NBiometricClient
    {
        private readonly List<NSubject> gallery = new List<NSubject>();
        private volatile int cancellations;

        public bool UseDeviceManager { get; set; }
        public NBiometricType BiometricTypes { get; set; }
        /// <summary>
        /// FingersReturnBinarizedImage, FingersCalculateNfiq, FingersTemplateSize,
        /// FingersMatchingSpeed, FingersFastExtraction, MatchingWithDetails and
        /// FingersMaximalRotation are stored but never read in this stub, whereas the SDK's
        /// extraction and matching follow them.
        /// </summary>
        public bool FingersReturnBinarizedImage { get; set; }
        public bool FingersCalculateNfiq { get; set; }
        public NTemplateSize FingersTemplateSize { get; set; }
        public int MatchingThreshold { get; set; }
        public NMatchingSpeed FingersMatchingSpeed { get; set; }
        public bool FingersCheckForDuplicatesWhenCapturing { get; set; }
        public bool FingersFastExtraction { get; set; }
        public byte FingersQualityThreshold { get; set; }
        public bool MatchingWithDetails { get; set; }
        public float FingersMaximalRotation { get; set; }
        public NDeviceManager DeviceManager { get; private set; }
        public NFScanner FingerScanner { get; set; }

        public void Initialize()
        {
            if (UseDeviceManager) DeviceManager = new NDeviceManager();
        }

        /// <summary>Ends the running tasks and empties the gallery.</summary>
        public void Reset()
        {
            Cancel();
            Clear();
        }

        public void Cancel()
        {
            cancellations++;
        }

        public void Clear()
        {
            lock (gallery) gallery.Clear();
        }

        public int GetCount()
        {
            lock (gallery) return gallery.Count;
        }

        public NBiometricStatus Enroll(NSubject subject)
        {
            if (string.IsNullOrEmpty(subject.Id)) return NBiometricStatus.InvalidId;
            lock (gallery) gallery.Add(subject);
            return NBiometricStatus.Ok;
        }

        public NBiometricStatus CreateTemplate(NSubject subject)
        {
            NFinger finger = subject.Fingers.FirstOrDefault(f => f.Image != null);
            if (finger == null) return NBiometricStatus.ObjectMissing;
            byte[] grid = NTemplate.FromImage(finger.Image);
            finger.Objects.Clear();
            finger.Objects.Add(new NFingerObject { Quality = NTemplate.Quality(grid) });
            finger.Status = finger.Objects[0].Quality >= FingersQualityThreshold ? NBiometricStatus.Ok : NBiometricStatus.BadObject;
            if (finger.Status == NBiometricStatus.Ok) subject.SetTemplate(new NTemplate(grid));
            return finger.Status;
        }

        public NBiometricTask CreateTask(NBiometricOperations operations, NSubject subject)
        {
            return new NBiometricTask(operations, subject);
        }

        public IAsyncResult BeginPerformTask(NBiometricTask task, AsyncCallback callback, object state)
        {
            int cancellation = cancellations;
            Task<NBiometricTask> running = Task.Factory.StartNew(s => Perform(task, cancellation), state);
            if (callback != null) running.ContinueWith(t => callback(t));
            return running;
        }

        public NBiometricTask EndPerformTask(IAsyncResult result)
        {
            return ((Task<NBiometricTask>)result).Result;
        }

        private NBiometricTask Perform(NBiometricTask task, int cancellation)
        {
            NSubject subject = task.Subject;
            NBiometricStatus status = NBiometricStatus.Ok;
            // Capture here only checks that FingerScanner is set and then uses whatever Image the
            // finger already holds; the SDK reads a new image from the scanner.
            if (task.Operations.HasFlag(NBiometricOperations.Capture) && FingerScanner == null) status = NBiometricStatus.SourceNotFound;
            if (status == NBiometricStatus.Ok && task.Operations.HasFlag(NBiometricOperations.CreateTemplate)) status = CreateTemplate(subject);
            if (status == NBiometricStatus.Ok && task.Operations.HasFlag(NBiometricOperations.Enroll))
                status = FingersCheckForDuplicatesWhenCapturing && Identify(subject) == NBiometricStatus.Ok ? NBiometricStatus.DuplicateFound : Enroll(subject);
            if (status == NBiometricStatus.Ok && task.Operations.HasFlag(NBiometricOperations.Identify)) status = Identify(subject);
            // Cancellation is checked only after every step has run, so a cancelled task may still
            // enroll before it reports Canceled; the SDK stops the running operation.
            task.Status = cancellation == cancellations ? status : NBiometricStatus.Canceled;
            return task;
        }

        private NBiometricStatus Identify(NSubject subject)
        {
            subject.MatchingResults.Clear();
            lock (gallery)
                foreach (NSubject enrolled in gallery)
                {
                    int score = NTemplate.Match(subject.GetTemplateBuffer(), enrolled.GetTemplateBuffer());
                    if (score >= MatchingThreshold) subject.MatchingResults.Add(new NMatchingResult { Id = enrolled.Id, Score = score });
                }
            return subject.MatchingResults.Count > 0 ? NBiometricStatus.Ok : NBiometricStatus.MatchNotFound;
        }
    }
}
