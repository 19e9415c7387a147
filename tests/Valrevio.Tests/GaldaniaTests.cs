using GALDANIA;
using Xunit;

namespace Valrevio.Tests
{
    public class GaldaniaTests
    {
        [Fact]
        public void TheFirstHeadsetMarkReadBackIsTheLatestRecorded()
        {
            // ConnectVALREVIODevice records "type*hardware*primary*secondary"; Button_Click takes
            // the hardware id of the first headset (type 1) mark that log.Read gives.
            log.writelogMark("1*3*2*5");
            log.writelogMark("4*2*3*5");
            log.writelogMark("1*4*1*0");
            log.writelogMark("2*2*4*1");
            var marks = log.Read();
            Assert.Equal(new[] { "2*2*4*1", "1*4*1*0", "4*2*3*5", "1*3*2*5" }, marks.GetRange(0, 4));
            Assert.Equal("4", marks.Find(mark => mark.Split('*')[0] == "1").Split('*')[1]);
        }
    }
}
