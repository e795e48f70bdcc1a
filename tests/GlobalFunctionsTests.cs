using SelsaRa;
using Xunit;

namespace DalviTor.Tests
{
    /// <summary>
    /// The rules the readings, statistics and settings rest on.
    /// </summary>
    public class GlobalFunctionsTests
    {
        [Fact]
        public void EngineeringFormatPicksPrefixAndDecimals()
        {
            // Prefix from the value's own magnitude; decimals shrink as the integer part grows.
            Assert.Equal("12.50m", GlobalFunctions.EngineeringFormat(0.0125, 0));
            Assert.Equal("-12.50m", GlobalFunctions.EngineeringFormat(-0.0125, 0));
            Assert.Equal("1.500k", GlobalFunctions.EngineeringFormat(1500, 0));
            // A fixed factor keeps the range's prefix and decimals for every value.
            Assert.Equal("500.000m", GlobalFunctions.EngineeringFormat(0.5, 1E-3));
            Assert.Equal("0.02", GlobalFunctions.EngineeringFormat(0.0234, 10));
        }

        [Fact]
        public void EngineeringTextParsesBackToMantissaAndExponent()
        {
            double value, exp;
            GlobalFunctions.FromEngineeringFormatToVal("12.5mW", out value, out exp);
            Assert.Equal(12.5, value);
            Assert.Equal(-3, exp);
            GlobalFunctions.FromEngineeringFormatToVal("30W", out value, out exp);
            Assert.Equal(30, value);
            Assert.Equal(0, exp);
        }

        [Fact]
        public void StatisticsWalkBackThroughTheRingAndSkipEmptySlots()
        {
            double[] samples = new double[40000];
            samples[1] = 1;
            samples[39999] = 5;
            samples[39998] = 3;
            // Four samples of 1000 us in a 4 ms window: slots 1, an empty 0, 39999 and 39998.
            GlobalFunctions.StatisticStruct st = GlobalFunctions.StatisticCalculation(samples, 1000, 1, 4);
            Assert.Equal(3, st.Average, 9);
            Assert.Equal(1, st.Minimum);
            Assert.Equal(5, st.Maximum);
            Assert.Equal(2, st.STDev, 9);
            // The longest listed window, an hour, takes the whole ring.
            Assert.Equal(3, GlobalFunctions.StatisticCalculation(samples, 1000, 1, 3600 * 1000).Average, 9);

            // The noise test's 150 samples, whatever the sample period.
            double[] store = new double[40000];
            for (int i = 150; i < 300; i++)
                store[i] = i % 2 == 0 ? 2 : 4;
            GlobalFunctions.StatisticStruct noise;
            Assert.True(GlobalFunctions.TestAllRAngeNoise(store, 1000, 300, out noise));
            Assert.Equal(3, noise.Average, 9);
            Assert.Equal(2, noise.Minimum);

            // One nonzero sample is not enough for statistics.
            double[] single = new double[40000];
            single[0] = 7;
            Assert.Equal(0, GlobalFunctions.StatisticCalculation(single, 1000, 0, 4).Average);
        }

        [Fact]
        public void BaudRateMustBeOneOfTheList()
        {
            string baud;
            int index;
            Assert.True(GlobalFunctions.CheckBaudRate("19200", out baud, out index));
            Assert.Equal("19200", baud);
            Assert.Equal(2, index);
            Assert.False(GlobalFunctions.CheckBaudRate("1234", out baud, out index));
            Assert.Equal("9600", baud);
        }

        [Fact]
        public void BinaryCommandsAreLoggedInHex()
        {
            Assert.Equal("$WX[0x01][0x0D]", GlobalFunctions.CangeBinaryCodesToString("$WX\u0001\r"));
            Assert.Equal("$HP[CR][LF]", GlobalFunctions.CangeBinaryCodesToString("$HP\r\n"));
            Assert.Equal("a b", GlobalFunctions.RemoveDoubleSpaces("  a    b "));
        }
    }
}
