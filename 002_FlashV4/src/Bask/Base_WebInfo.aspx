<%@ Page Language="C#" Inherits="FlashV4.Bask.WebInfo" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>站点设置</title></head>
<body>
<form id="form1" runat="server">
<table>
<tr><td>网站名称：</td><td><asp:TextBox ID="title" runat="server" Columns="60" /></td></tr>
<tr><td>网址：</td><td><asp:TextBox ID="url" runat="server" Columns="60" /></td></tr>
<tr><td>注册码：</td><td><asp:TextBox ID="key" runat="server" Columns="60" /></td></tr>
<tr><td>统计代码：</td><td><asp:TextBox ID="countjs" runat="server" TextMode="MultiLine" Rows="6" Columns="60" /></td></tr>
<tr><td></td><td><asp:Button ID="Button1" runat="server" Text="保存" OnClick="Button1_Click" /></td></tr>
</table>
</form>
<%=JsStr %>
</body>
</html>
