<%@ Page Language="C#" Inherits="FlashV4.Bask.Category" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>类别管理</title></head>
<body>
<form id="form1" runat="server">
<table>
<tr><th>序号</th><th>编号</th><th>名称</th><th>排序</th><th>操作</th></tr>
<asp:Repeater ID="rplist" runat="server"><ItemTemplate>
<tr><td><%# k++ %></td><td><%# Eval("id") %></td><td><%# Eval("name") %></td><td><%# Eval("odx") %></td>
<td><asp:LinkButton ID="lbtnMod" runat="server" CommandArgument='<%# Eval("id") %>' OnClick="lbtn_mod">修改</asp:LinkButton>
<asp:LinkButton ID="lbtnDel" runat="server" CommandArgument='<%# Eval("id") %>' OnClick="lbtn_del">删除</asp:LinkButton></td></tr>
</ItemTemplate></asp:Repeater>
</table>
<table>
<tr><td>编号：</td><td><asp:TextBox ID="id" runat="server" /></td></tr>
<tr><td>名称：</td><td><asp:TextBox ID="name" runat="server" /></td></tr>
<tr><td>排序：</td><td><asp:TextBox ID="odx" runat="server" /></td></tr>
<tr><td>关键字：</td><td><asp:TextBox ID="keys" runat="server" Columns="60" /></td></tr>
<tr><td>描述：</td><td><asp:TextBox ID="des" runat="server" TextMode="MultiLine" Rows="3" Columns="60" /></td></tr>
<tr><td></td><td><asp:Button ID="Button1" runat="server" Text="添加" OnClick="Button1_Click" /> <asp:Button ID="Button2" runat="server" Text="保存" OnClick="Button2_Click" /></td></tr>
</table>
</form>
<%=JsStr %>
</body>
</html>
