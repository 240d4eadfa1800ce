<%@ Page Language="C#" Inherits="FlashV4.Bask.AdvClass" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><meta charset="utf-8" /><title>列表页广告</title></head>
<body>
<form id="form1" runat="server">
<p>广告一 adv/cls1.html：<br /><asp:TextBox ID="adv1" runat="server" TextMode="MultiLine" Rows="6" Columns="90" /></p>
<p>广告二 adv/cls2.html：<br /><asp:TextBox ID="adv2" runat="server" TextMode="MultiLine" Rows="6" Columns="90" /></p>
<p>广告三 adv/cls3.html：<br /><asp:TextBox ID="adv3" runat="server" TextMode="MultiLine" Rows="6" Columns="90" /></p>
<p><asp:Button ID="Button1" runat="server" Text="保存" OnClick="Button1_Click" /> <asp:Button ID="Button2" runat="server" Text="重新读取" OnClientClick="location.href=location.href;return false;" /></p>
</form>
<%=JsStr %>
</body>
</html>
