<%@ Page Language="C#" Inherits="FlashV4.Bask.WebInfo1" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><meta charset="utf-8" /><title>头部与顶部</title></head>
<body>
<form id="form1" runat="server">
<p>头部 inc/head.html：<br /><asp:TextBox ID="head" runat="server" TextMode="MultiLine" Rows="8" Columns="90" /></p>
<p>顶部 inc/top.html：<br /><asp:TextBox ID="top" runat="server" TextMode="MultiLine" Rows="8" Columns="90" /></p>
<p><asp:Button ID="Button1" runat="server" Text="保存" OnClick="Button1_Click" /> <asp:Button ID="Button2" runat="server" Text="重新读取" OnClientClick="location.href=location.href;return false;" /></p>
</form>
<%=JsStr %>
</body>
</html>
