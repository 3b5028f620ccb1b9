# 내 백업 entry script: loads the licence guard into this session.
Add-Type -Path (Join-Path $PSScriptRoot 'LicenseGuard.cs') -ReferencedAssemblies System.Web.Extensions
