using System.IO;
using Xunit;

public class StartTests
{
 [Fact]
 public void StudioOpensOnTheEngineWithTheSavedProject()
 {
  using(var studio=new Studio())
  {
   Assert.Equal("30.0 FPS   ·   0 görüntü kaynağı hazır   ·   Başlamak için telefon bağlayın",studio.Status);
   studio.Client.Close();
  }
  using(var studio=new Studio("{\"Version\":1,\"Width\":1920,\"Height\":1080,\"Fps\":30,\"Sources\":[{\"Name\":\"Logo\",\"Type\":\"image_source\",\"Settings\":{\"file\":\"logo.png\"},\"Visible\":true,\"Width\":1920,\"Height\":1080,\"Volume\":1}]}"))
  {
   Assert.Equal(new[]{"Logo"},studio.Names);
   Assert.StartsWith("30.0 FPS   ·   1 görüntü kaynağı hazır",studio.Status);
  }
 }
}
