/*
 * Exports a two-source project from one studio and imports it into another, replacing that
 * studio's source. It then checks that a refused file leaves both the list and the engine as they
 * were.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

public class ProjectFileTests
{
 [Fact]
 public void ExportedProjectImportsIntoAnotherStudioAndARefusedFileChangesNothing()
 {
  string file=Path.Combine(Path.GetTempPath(),"camport-"+Guid.NewGuid().ToString("N")+".camport.json");
  try
  {
   using(var s=new Studio(Studio.Scene(Studio.Text("A"),Studio.Phone("P",4747))))s.Choose(file).Menu("Dosya","Projeyi dışa aktar…");
   using var studio=new Studio(Studio.Scene(Studio.Text("C")));
   studio.Choose(file).Menu("Dosya","Projeyi içe aktar…");
   Assert.Equal(new[]{"A","P"},studio.Names);Assert.Equal(studio.Names,studio.Saved.Sources.Select(x=>x.Name));
   // Only engine indexes 0 and 1 hold ready sources after the import; index 2 does not.
   Assert.Equal((1,1,0),(Native.cp_source_ready(0),Native.cp_source_ready(1),Native.cp_source_ready(2)));
   File.WriteAllText(file,"{\"Version\":1,\"Width\":1920,\"Height\":1080,\"Fps\":29,\"Sources\":[]}");
   studio.Choose(file).Menu("Dosya","Projeyi içe aktar…");
   Assert.Equal("CamPort.Client: Unsupported project video settings.",studio.Messages.Single());
   // After the 29 fps file is refused, the list, the saved project and engine index 1 are
   // unchanged.
   Assert.Equal(new[]{"A","P"},studio.Names);Assert.Equal(2,studio.Saved.Sources.Count);Assert.Equal(1,Native.cp_source_ready(1));
  }
  finally{File.Delete(file);}
 }
}
