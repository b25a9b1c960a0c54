/*
 * Bodies for the template calls. Create takes props typed as TProps, but mutate takes them as
 * object, so its type is not checked against IProps. TemplateGetRequest has no fields. The listing
 * comes back in one of two forms: untyped, where the tests read Props as a JsonElement, or as
 * TemplateGetResponse<TProps>, with each template's props deserialized to TProps.
 */
using System.Collections.Generic;
using Beldezo.Net.Client.Protocol.DTO;

namespace Beldezo.Net.Client.Protocol.RequestAndResponse.Template {
    public class TemplateCreateRequest<TProps> where TProps : IProps {
        public string Name { get; set; }
        public TProps Props { get; set; }
    }

    public class TemplateCreateResponse {
        public string TemplateId { get; set; }
    }

    public class TemplateMutateRequest {
        public string TemplateId { get; set; }
        public object Props { get; set; }
    }

    public class TemplateMutateResponse {
        public string TemplateId { get; set; }
    }

    public class TemplateGetRequest {
    }

    public class TemplateGetResponse {
        public List<TemplateDTO> Templates { get; set; }
    }

    public class TemplateGetResponse<TProps> where TProps : IProps {
        public List<TemplateDTO<TProps>> Templates { get; set; }
    }
}
