/*
 * A dialog for choosing a phone, whose result is read from SelectedDevice after it closes with OK.
 * Search runs when the form is shown and each time the refresh button is clicked. It collects
 * Wi-Fi devices from Devices.Discover, appends USB devices, refills the list and selects the first
 * entry. The manual-IP button also closes with OK but leaves SelectedDevice null, so callers tell
 * manual entry apart from a picked device by that null.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

sealed class DevicePicker : StudioForm { readonly ListBox list = new ListBox{Dock=DockStyle.Fill,BackColor=StudioTheme.Background,ForeColor=Color.White,BorderStyle=BorderStyle.None,Font=new Font("Segoe UI",12),ItemHeight=38,IntegralHeight=false};readonly Label message = new Label{Dock=DockStyle.Top,Height=85,Text="Telefonda VelviLio uygulamasını açın.\nWi-Fi için aynı ağa bağlanın veya USB kablosunu takın.",ForeColor=StudioTheme.Muted};
 /// <summary>
 /// searching stops the Shown handler and the refresh button from running two overlapping searches,
 /// since each one awaits discovery.
 /// </summary>
 Button refresh, connect; bool searching;
 internal Device SelectedDevice;
 internal DevicePicker(){Text="Cihaz ekle";Size=new Size(540,500);MinimumSize=new Size(500,420);StudioTheme.Apply(this);Padding=new Padding(22);
  var title=new Label{Text="Telefonunu bağla",Font=new Font("Segoe UI Semibold",20),Dock=DockStyle.Top,Height=55};
  var buttons=new FlowLayoutPanel{Dock=DockStyle.Bottom,Height=90,WrapContents=true};refresh=StudioTheme.Button("Listeyi yenile",async()=>await Search());connect=StudioTheme.Button("Bağlan",Connect);connect.BackColor=StudioTheme.Accent;connect.Enabled=false;var ip=StudioTheme.Button("Wi-Fi IP kullan",()=>{SelectedDevice=null;DialogResult=DialogResult.OK;});buttons.Controls.AddRange(new Control[]{ip,refresh,connect});Controls.Add(list);Controls.Add(message);Controls.Add(title);Controls.Add(buttons);
  // Connect is enabled only while the selection is a Device. A double click goes through Connect,
  // which ignores any other selection.
  list.SelectedIndexChanged+=delegate{connect.Enabled=list.SelectedItem is Device;};list.DoubleClick+=delegate{Connect();};Shown+=async delegate{await Search();};
 }
 void Connect(){if(!(list.SelectedItem is Device))return;SelectedDevice=(Device)list.SelectedItem;DialogResult=DialogResult.OK;}
 /// <summary>
 /// A USB failure is caught on its own, so Wi-Fi results still appear with the translated USB error
 /// appended. IsDisposed is checked after the awaits because the form may close during discovery.
 /// The count is put before the translated suffix, so the catalog key stays a fixed string; with 3
 /// devices, the text is "3" plus the translated suffix.
 /// </summary>
 async Task Search(){if(searching)return;searching=true;refresh.Enabled=false;message.Text="Wi-Fi ve USB cihazları aranıyor…";try{var found=await Devices.Discover();var usb="";try{found.AddRange(await Devices.Usb());}catch(Exception ex){usb="\nUSB: "+L.T(ex.Message);}if(IsDisposed)return;list.Items.Clear();foreach(var d in found)list.Items.Add(d);if(found.Count>0)list.SelectedIndex=0;message.Text=(found.Count==0?"Cihaz bulunamadı. Aynı ağı ve USB hata ayıklama iznini kontrol edin.\nWi-Fi IP kullan ile elle bağlanabilirsiniz.":found.Count+L.T(" cihaz bulundu. Bağlanmak istediğiniz telefonu seçin."))+usb;}catch(Exception ex){if(!IsDisposed)message.Text="Arama tamamlanamadı: "+ex.Message;}finally{searching=false;if(!IsDisposed)refresh.Enabled=true;}}
}
