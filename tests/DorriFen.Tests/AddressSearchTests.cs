using DorriFen.Device;
using Xunit;

namespace DorriFen.Tests
{
    public class AddressSearchTests
    {
        [Fact]
        public void SearchWaitsThreeSecondsAfterTheLastKeystroke()
        {
            using var phone = new Phone();
            phone.SignIn("driver123");
            phone.Do("open ProfilePage");
            phone.Do("tap EditIcon");
            phone.Do("tap Fuente Osmeña Circle, Cebu City");
            phone.Do("type entry Ayala");
            phone.Do("type entry Ayala Center");
            Assert.DoesNotContain("Ayala Center Cebu", phone.Do("wait 1.5"));
            Assert.Contains("Ayala Center Cebu", phone.Do("wait 3"));
        }
    }
}
