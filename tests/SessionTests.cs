using Ellevel.MTS.MobileApp.Codes.Helpers;
using Ellevel.MTS.MobileApp.Codes.Models;
using Xunit;

namespace Ellevel.MTS.Tests
{
    public class SessionTests
    {
        [Fact]
        public void SavedDriverIsReadBackWithVehicleAndServer()
        {
            // LoginPage writes the driver this way and App reads it back to pick the first screen.
            var saved = Serialization.Instance.SerializeToString(new DriverModel { Id = 7, TCKN = "111", SelectedVehicle_Id = 3, ConnectedApi = "http://127.0.0.1:5005/" });
            var read = Serialization.Instance.DeserializeFromXmlString<DriverModel>(saved);
            Assert.Equal(7, read.Id);
            Assert.Equal(3, read.SelectedVehicle_Id);
            Assert.Equal("http://127.0.0.1:5005/", read.ConnectedApi);
        }
    }
}
