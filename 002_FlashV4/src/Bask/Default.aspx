<%@ Page Language="C#" Inherits="FlashV4.Bask.Default" %>
