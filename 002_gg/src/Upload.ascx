<%@ Control Language="c#" AutoEventWireup="false" Codebehind="Upload.ascx.cs" Inherits="gg.Upload" %>
<input id="txtFile" type="file" runat="server">
<asp:Button id="btnUpload" runat="server" Text="上傳"></asp:Button>
<asp:Label id="lblMsg" runat="server"></asp:Label>
