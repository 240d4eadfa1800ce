<%@ Page Language="C#" Inherits="FlashV4.Bask.FlistADM" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>游戏编辑</title></head>
<body>
<form id="form1" runat="server">
<table>
<tr><td>编号：</td><td><asp:TextBox ID="id" runat="server" /></td></tr>
<tr><td>类别：</td><td><asp:DropDownList ID="kid" runat="server" DataTextField="name" DataValueField="id" /></td></tr>
<tr><td>名称：</td><td><asp:TextBox ID="name" runat="server" Columns="40" /></td></tr>
<tr><td>地址：</td><td><asp:TextBox ID="url" runat="server" Columns="60" /></td></tr>
<tr><td>图片：</td><td><asp:TextBox ID="url1" runat="server" Columns="60" /></td></tr>
<tr><td>介绍：</td><td><asp:TextBox ID="ubb" runat="server" TextMode="MultiLine" Rows="8" Columns="60" /></td></tr>
<tr><td>时间：</td><td><asp:TextBox ID="dtime" runat="server" /></td></tr>
<tr><td></td><td><asp:Button ID="Button1" runat="server" Text="提交" OnClick="Button1_Click" /></td></tr>
</table>
</form>
<%=JsStr %>
</body>
</html>
