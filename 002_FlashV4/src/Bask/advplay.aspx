<%@ Page Language="C#" Inherits="FlashV4.Bask.AdvPlay" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>播放页广告</title></head>
<body>
<form id="form1" runat="server">
<p>广告 adv/adv_play.html：<br /><asp:TextBox ID="adv1" runat="server" TextMode="MultiLine" Rows="8" Columns="90" /></p>
<p><asp:Button ID="Button1" runat="server" Text="保存" OnClick="Button1_Click" /></p>
</form>
<%=JsStr %>
</body>
</html>
