<%@ Page Language="C#" Inherits="FlashV4.Bask.WebLinks" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><meta charset="utf-8" /><title>友情链接</title></head>
<body>
<form id="form1" runat="server">
<p>友情链接 inc/links.html：<br /><asp:TextBox ID="link" runat="server" TextMode="MultiLine" Rows="12" Columns="90" /></p>
<p><asp:Button ID="Button1" runat="server" Text="保存" OnClick="Button1_Click" /></p>
</form>
<%=JsStr %>
</body>
</html>
