<%@ Application Language="C#" Inherits="PELBENEX.Web.Global" %>
