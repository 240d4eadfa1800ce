<%@ Page Language="C#" Inherits="FlashV4.Bask.Updates" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>游戏总数</title></head>
<body>
<p>游戏总数：<%=rows %></p>
<%=JsStr %>
</body>
</html>
