<%@ Page Language="C#" Inherits="FlashV4.Bask.Login" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>管理登录</title></head>
<body>
<form id="form1" runat="server">
<table>
<tr><td>用户名：</td><td><asp:TextBox ID="uname" runat="server" /></td></tr>
<tr><td>密码：</td><td><asp:TextBox ID="pwd" runat="server" TextMode="Password" /></td></tr>
<tr><td>验证码：</td><td><asp:TextBox ID="code" runat="server" /> <img src="../GetCode.aspx" alt="验证码" onclick="this.src='../GetCode.aspx?'+Math.random();" /></td></tr>
<tr><td></td><td><asp:CheckBox ID="rememberme" runat="server" Text="记住我" /></td></tr>
<tr><td></td><td><asp:Button ID="Button1" runat="server" Text="登录" OnClick="Button1_Click" /></td></tr>
</table>
</form>
<%=JsStr %>
</body>
</html>
