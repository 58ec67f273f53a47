/*
 * Checks that HPTimer measures each Start/Stop interval in seconds over three sleeps of about 50
 * ms.
 */
using System.Threading;
using HatTimer;
using Xunit;

namespace BrasaTor.Tests
{
    public class HPTimerTests
    {
        [Fact]
        public void TimesFrames()
        {
            HPTimer timer = new HPTimer();
            double start = timer.CurrentTime;
            for (int i = 0; i < 3; i++)
            {
                timer.Start();
                Thread.Sleep(50);
                timer.Stop();
                // The lower bound allows timer rounding, the upper one allows scheduler delay.
                Assert.InRange(timer.TimeElapsed, 0.049, 0.5);
                Assert.Equal(timer.TimeElapsed, timer.LastFrameTime);
            }
            Assert.InRange(timer.AverageFrameTime, 0.049, 0.5);
            Assert.True(timer.CurrentTime > start);
        }
    }
}
