/* Stands in for user32's SetParent under Mono (whose user32 mapping, libMonoSupportW, lacks it): the call is
   handed to VsHost (PropertyPageFrame.cs), which puts the child window's control into the parent's. Mapped for
   the Shell framework's P/Invoke in Microsoft.VisualStudio.Shell.Framework.dll.config; built by VsHost.csproj. */
typedef void *(*set_parent_fn)(void *child, void *parent);
static set_parent_fn handler;

void vshost_set_parent_handler(set_parent_fn f) { handler = f; }

void *SetParent(void *child, void *parent) { return handler ? handler(child, parent) : 0; }
