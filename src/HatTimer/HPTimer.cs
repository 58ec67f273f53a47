using System;
using System.Runtime.InteropServices;

namespace HatTimer
{
    /** High Performance Timer. Extremly useful for game mechanics.
        Example:
        HPTimer timer = new HPTimer();
        for (int i = 0; i < 25; i++) {
            timer.Start();
            Thread.Sleep(50);
            timer.Stop();
        }
        Console.WriteLine("Last frame time: {0:F6} s",
        timer.LastFrameTime);
        Console.WriteLine("Average frame time: {0:F5}",
        timer.AverageFrameTime);
    */
    public class HPTimer
    {
        // These are for HP timers
        long startTime;
        long stopTime;
        long frequency;
        double lastFrameTime;

        // These are for the frames per sec calculations
        long avStartTime;
        long avTime;
        double averageFrameTime;
        // WIN32 APIs
        [DllImport("Kernel32.dll")]
        private static extern bool QueryPerformanceCounter(out long lpPerformanceCount);
        [DllImport("Kernel32.dll")]
        private static extern bool QueryPerformanceFrequency(out long lpFrequency);

        /// <summary>
        /// The frequency is read once here and is fixed for the life of the timer; every elapsed
        /// time divides counter ticks by it.
        /// </summary>
        public HPTimer()
        {
            startTime = 0;
            stopTime = 0;
            lastFrameTime = 0.0;
            // These are for the frames per sec calculations
            avStartTime = 0;
            avTime = 0;
            averageFrameTime = 0.0;
            // We need the frquency
            if (false == QueryPerformanceFrequency(out frequency))
            {
                // Without a valid frequency every later division would be by zero, so construction
                // fails instead.
                throw new System.ComponentModel.Win32Exception();
            }
        }
        // Start the timer
        public void Start()
        {
            // Sleep the thread
            System.Threading.Thread.Sleep(0);
            // Use the Highperformance timer
            QueryPerformanceCounter(out startTime);
        }
        // Stop the timer
        public void Stop()
        {
            // Use the Highperformance timer
            QueryPerformanceCounter(out stopTime);
            // Stop must follow Start; without a Start, startTime is 0 and the result is the whole
            // counter value in seconds.
            lastFrameTime = TimeElapsed;
            avTime++;
            // To see if we are supposed to reset the averages yet
            if (((double)(stopTime - avStartTime) / (double)frequency) >= 1.0)
            {
                // The first Stop has no window yet, so it takes the frame's own time.
                averageFrameTime = avStartTime == 0 ? lastFrameTime : (double)(stopTime - avStartTime) / (double)frequency / avTime;
                avStartTime = stopTime;
                avTime = 0;
            }
        }
        // Amount off time elapsed
        public double TimeElapsed { get { return (double)(stopTime - startTime) / (double)frequency; } }
        // Amount of time the frame is rendering
        public double LastFrameTime { get { return lastFrameTime; } }
        // Average frame time
        public double AverageFrameTime { get { return averageFrameTime; } }
        public double CurrentTime
        {
            get
            {
                QueryPerformanceCounter(out long tmp);
                // Absolute seconds since the counter's origin; only differences between two
                // readings are meaningful.
                return (double)tmp / (double)frequency;
            }
        }
    }
}
