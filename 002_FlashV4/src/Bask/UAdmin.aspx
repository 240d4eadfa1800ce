<%@ Page Language="C#" Inherits="FlashV4.Bask.UAdmin" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>管理员</title></head>
<body>
<form id="form1" runat="server">
<table>
<tr><th>序号</th><th>编号</th><th>用户名</th><th>登录次数</th><th>最后IP</th><th>最后时间</th><th>操作</th></tr>
<asp:Repeater ID="rplist" runat="server"><ItemTemplate>
<tr><td><%# k++ %></td><td><%# Eval("id") %></td><td><%# Eval("username") %></td><td><%# Eval("lgtimes") %></td><td><%# Eval("lastip") %></td><td><%# Eval("lasttime") %></td>
<td><asp:LinkButton ID="lbtnMod" runat="server" CommandArgument='<%# Eval("id") %>' OnClick="lbtn_mod">修改</asp:LinkButton>
<asp:LinkButton ID="lbtnDel" runat="server" CommandArgument='<%# Eval("id") %>' OnClick="lbtn_del">删除</asp:LinkButton></td></tr>
</ItemTemplate></asp:Repeater>
</table>
<table>
<tr><td>编号：</td><td><asp:TextBox ID="id" runat="server" /></td></tr>
<tr><td>用户名：</td><td><asp:TextBox ID="username" runat="server" /></td></tr>
<tr><td>密码：</td><td><asp:TextBox ID="password" runat="server" TextMode="Password" /> (留空不改)</td></tr>
<tr><td>登录次数：</td><td><asp:TextBox ID="lgtimes" runat="server" /></td></tr>
<tr><td></td><td><asp:Button ID="Button1" runat="server" Text="添加" OnClick="Button1_Click" /> <asp:Button ID="Button2" runat="server" Text="保存" OnClick="Button2_Click" /></td></tr>
</table>
</form>
<%=JsStr %>
</body>
</html>
