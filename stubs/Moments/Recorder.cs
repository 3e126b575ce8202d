// Stands in for the Moments GIF recorder (namespace Moments), a component on the camera: it
// counts the frames it would capture (at its frame rate, keeping the last bufferSize seconds), and
// Save writes a small valid GIF (one blank 1x1 image per kept frame) under
// Application.persistentDataPath, raising OnPreProcessingDone, OnFileSaveProgress and OnFileSaved
// on the following frames. Nothing is captured. Written for this project.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Moments
{
    public enum RecorderState
    {
        Recording,
        Paused,
        PreProcessing,
    }

    public sealed class Recorder : MonoBehaviour
    {
        public bool m_AutoAspect = true;
        public int m_Width = 320;
        public int m_Height = 200;
        public int m_FramePerSecond = 15;
        public int m_Repeat = 0;
        public float m_BufferSize = 3f;

        /// <summary>Called once the frames are ready to be written.</summary>
        [NonSerialized] public Action OnPreProcessingDone;

        /// <summary>(worker id, progress 0..1).</summary>
        [NonSerialized] public Action<int, float> OnFileSaveProgress;

        /// <summary>(worker id, the saved file's path).</summary>
        [NonSerialized] public Action<int, string> OnFileSaved;

        [NonSerialized] RecorderState m_State = RecorderState.Paused;
        [NonSerialized] int m_Frames;
        [NonSerialized] float m_TimeSinceFrame;
        [NonSerialized] string m_SaveFolder;
        [NonSerialized] readonly List<SaveJob> m_Jobs = new List<SaveJob>();
        [NonSerialized] int m_NextWorkerId;

        sealed class SaveJob
        {
            public int id;
            public string path;
            public int frames;
            public int width;
            public int height;
            public int step;
        }

        /// <summary>Where Save writes; Application.persistentDataPath unless set.</summary>
        public string SaveFolder
        {
            get { return string.IsNullOrEmpty(m_SaveFolder) ? Application.persistentDataPath : m_SaveFolder; }
            set { m_SaveFolder = value; }
        }

        /// <summary>Width over height of the GIF; with auto aspect the height follows the screen's shape.</summary>
        public float AspectRatio
        {
            get
            {
                int height = Height;
                return height > 0 ? m_Width / (float)height : 1f;
            }
        }

        int Height => m_AutoAspect && Screen.width > 0 ? Mathf.RoundToInt(m_Width * Screen.height / (float)Screen.width) : m_Height;

        /// <summary>The frames kept now.</summary>
        public int FrameCount => m_Frames;

        int MaxFrames => Mathf.Max(1, Mathf.RoundToInt(m_BufferSize * m_FramePerSecond));

        public void Record()
        {
            if (m_State == RecorderState.PreProcessing) return;
            m_State = RecorderState.Recording;
        }

        public void Pause()
        {
            if (m_State == RecorderState.PreProcessing) return;
            m_State = RecorderState.Paused;
        }

        public void FlushMemory()
        {
            if (m_State == RecorderState.PreProcessing) return;
            m_Frames = 0;
            m_TimeSinceFrame = 0f;
        }

        public void Save() => Save(DateTime.Now.ToString("yyyyMMddHHmmssffff"));

        /// <summary>Stops recording and writes the kept frames to SaveFolder/filename.gif.</summary>
        public void Save(string filename)
        {
            if (m_State == RecorderState.PreProcessing)
            {
                Debug.LogWarning("Attempting to save during the pre-processing step.");
                return;
            }
            if (m_Frames == 0)
            {
                Debug.LogWarning("Nothing to save. Maybe you forgot to start the recorder?");
                return;
            }
            m_State = RecorderState.PreProcessing;
            m_Jobs.Add(new SaveJob
            {
                id = ++m_NextWorkerId,
                path = Path.Combine(SaveFolder, filename + ".gif"),
                frames = m_Frames,
                width = Mathf.Max(1, m_Width),
                height = Mathf.Max(1, Height),
            });
        }

        void Update()
        {
            if (m_State == RecorderState.Recording)
            {
                m_TimeSinceFrame += Time.unscaledDeltaTime;
                float frameTime = 1f / Mathf.Max(1, m_FramePerSecond);
                while (m_TimeSinceFrame >= frameTime)
                {
                    m_TimeSinceFrame -= frameTime;
                    m_Frames = Mathf.Min(m_Frames + 1, MaxFrames);
                }
            }
            if (m_Jobs.Count > 0) StepJobs();
        }

        // One step a frame: pre-processing done (recording may go on), then half written, then saved.
        void StepJobs()
        {
            foreach (var job in m_Jobs.ToArray())
            {
                job.step++;
                if (job.step == 1)
                {
                    m_State = RecorderState.Paused;
                    OnPreProcessingDone?.Invoke();
                }
                else if (job.step == 2)
                {
                    OnFileSaveProgress?.Invoke(job.id, 0.5f);
                }
                else
                {
                    WriteGif(job);
                    m_Jobs.Remove(job);
                    OnFileSaveProgress?.Invoke(job.id, 1f);
                    OnFileSaved?.Invoke(job.id, job.path);
                }
            }
        }

        void WriteGif(SaveJob job)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(job.path));
            using (var w = new BinaryWriter(File.Create(job.path)))
            {
                w.Write(new[] { (byte)'G', (byte)'I', (byte)'F', (byte)'8', (byte)'9', (byte)'a' });
                w.Write((ushort)job.width);
                w.Write((ushort)job.height);
                w.Write(new byte[] { 0x80, 0, 0 });             // a global table of two colours
                w.Write(new byte[] { 0, 0, 0, 255, 255, 255 }); // black, white
                w.Write(new byte[] { 0x21, 0xFF, 11 });         // loop count (the repeat setting)
                w.Write(System.Text.Encoding.ASCII.GetBytes("NETSCAPE2.0"));
                w.Write(new byte[] { 3, 1 });
                w.Write((ushort)Mathf.Max(0, m_Repeat));
                w.Write((byte)0);
                ushort delay = (ushort)Mathf.RoundToInt(100f / Mathf.Max(1, m_FramePerSecond));
                for (int i = 0; i < job.frames; i++)
                {
                    w.Write(new byte[] { 0x21, 0xF9, 4, 0 });   // frame delay in hundredths
                    w.Write(delay);
                    w.Write(new byte[] { 0, 0 });
                    w.Write((byte)0x2C);                        // a 1x1 image at the corner
                    w.Write((ushort)0);
                    w.Write((ushort)0);
                    w.Write((ushort)1);
                    w.Write((ushort)1);
                    w.Write((byte)0);
                    w.Write(new byte[] { 2, 2, 0x44, 0x01, 0 }); // LZW: clear, colour 0, end
                }
                w.Write((byte)0x3B);
            }
        }
    }
}
