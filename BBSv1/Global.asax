<%@ Application Inherits="BBSv1.Global" %>
