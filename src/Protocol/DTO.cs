namespace Beldezo.Net.Client.Protocol.DTO {
    /// <summary>
    /// Marks a caller's class that holds the props of a template or token.
    /// </summary>
    public interface IProps {
    }

    public class ErrorResponse {
        public string message { get; set; }
    }

    public class TokenDTO {
        public string TokenId { get; set; }
        public string TemplateId { get; set; }
        public object Props { get; set; }
    }

    public class TemplateDTO {
        public string TemplateId { get; set; }
        public string Name { get; set; }
        public object Props { get; set; }
    }

    public class TemplateDTO<TProps> where TProps : IProps {
        public string TemplateId { get; set; }
        public string Name { get; set; }
        public TProps Props { get; set; }
    }
}
