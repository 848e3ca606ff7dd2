<%@ Page Language="C#" AutoEventWireup="true" Inherits="ASP.SysErr" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>系统错误</title></head>
<body>
<p>请求参数含有非法字符，已被系统拦截。</p>
</body>
</html>
