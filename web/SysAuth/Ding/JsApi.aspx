<%@ Page Language="C#" AutoEventWireup="true" Inherits="SysAuth_Ding_JsApi" %>
<!DOCTYPE html>
<html>
<head>
    <title>钉钉登录</title>
    <script src="https://g.alicdn.com/dingding/dingtalk-jsapi/2.10.3/dingtalk.open.js"></script>
</head>
<body>
    <span id="corpId"><%= CorpId %></span>
    <script>
        dd.ready(function () {
            dd.runtime.permission.requestAuthCode({
                corpId: "<%= CorpId %>",
                onSuccess: function (info) { location.href = "ServerApi.aspx?code=" + encodeURIComponent(info.code); }
            });
        });
    </script>
</body>
</html>
