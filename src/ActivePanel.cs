public enum ActivePanel { None, LoginPanel, ConnectionPanel, ServerErrorPanel, UpdateNeeded }
