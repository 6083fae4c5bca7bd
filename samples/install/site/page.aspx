<%@ Page Language="C#" %>
<html><body>Page at <%= DateTime.Now %></body></html>
